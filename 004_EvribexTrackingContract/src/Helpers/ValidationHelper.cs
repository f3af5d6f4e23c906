/*
 * Finds and creates the validator in the contract assembly for a given request or item type, by
 * scanning for a class that derives from AbstractValidator of exactly that type.
 */
using System.Linq;
using System.Reflection;
using FluentValidation;

namespace Evribex.Tracking.Contract.Helpers
{
    public static class ValidationHelper
    {
        public static IValidator<T> FindValidator<T>()
        {
            var type = FindValidatorType(typeof(BaseRequest.BaseRequestValidator).Assembly, typeof(T));
            return (IValidator<T>) System.Activator.CreateInstance(type);
        }
        
        public static IValidator FindValidator(System.Type type)
        {
            var validatorType = FindValidatorType(typeof(BaseRequest.BaseRequestValidator).Assembly, type);
            return (IValidator) System.Activator.CreateInstance(validatorType);
        }
        
        private static System.Type FindValidatorType(Assembly assembly, System.Type type)
        {
            if (assembly == null) throw new System.ArgumentNullException(nameof(assembly));
            if (type == null) throw new System.ArgumentNullException(nameof(type));
                
            var validatorType = typeof(AbstractValidator<>).MakeGenericType(type);
            // Matches only the exact type, so a derived request type yields its own validator, not
            // the base one. With no match the result is null, and Activator.CreateInstance then
            // throws ArgumentNullException.
            return assembly.GetTypes().FirstOrDefault(t => t.IsSubclassOf(validatorType));
        }
    }
}
