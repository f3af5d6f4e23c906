/*
 * Describes a code type: character class, length range, validator, optional check digit and regex.
 */
using Evribex.Tracking.Logistic.Shared.Enums;
using System;

namespace Evribex.Tracking.Logistic.Shared.Models
{
    public record TypeInfo(
        CharClass CharClass,
        int MinLength,
        int MaxLength,
        Func<string, ParseOptions, bool> Validator,
        int? CheckDigit = null,
        string? Regex = null);
}
