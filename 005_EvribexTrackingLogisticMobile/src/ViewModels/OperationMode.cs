/*
 * Two-value enumeration; Add is 0, so it is the default value.
 */
namespace Evribex.Tracking.Logistic.Mobile.ViewModels;

public enum OperationMode
{
    Add,
    Edit
}
