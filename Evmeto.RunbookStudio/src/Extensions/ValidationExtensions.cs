using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EnsureThat;
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Validators;

namespace Evmeto.RunbookStudio.Extensions;

public static class ValidationExtensions
{
    /// <summary>
    /// Failures with Info severity count as neither errors nor warnings.
    /// </summary>
    public static bool IsError(this ValidationFailure value)
    {
        Ensure.Any.IsNotNull(value, nameof(value));

        return value.Severity == Severity.Error;
    }

    /// <summary>
    /// Combines multiple validation results
    /// </summary>
    /// <param name="source"></param>
    /// <param name="other"></param>
    /// <returns></returns>
    public static ValidationResult Merge(this ValidationResult source, ValidationResult other)
    {
        Ensure.Any.IsNotNull(source, nameof(source));
        Ensure.Any.IsNotNull(other, nameof(other));

        // The failures of source come first, then those of other. Duplicates are kept.
        return new ValidationResult(
            source.Errors.Concat(other.Errors));
    }

    /// <summary>
    /// Combines multiple validation results
    /// </summary>
    /// <param name="items"></param>
    /// <returns></returns>
    public static ValidationResult Merge(this IEnumerable<ValidationResult> items)
    {
        // A null sequence gives an empty, valid result, but a null element inside it throws.
        var errors = items?.SelectMany(x => x.Errors) ??
                     Enumerable.Empty<ValidationFailure>();

        return new ValidationResult(errors);
    }

    public static bool IsWarning(this ValidationFailure value)
    {
        Ensure.Any.IsNotNull(value, nameof(value));

        return value.Severity == Severity.Warning;
    }

    /// <summary>
    /// Validates a property of a given target using the specified FluentValidation validator.
    /// </summary>
    /// <typeparam name="T">Type of the validation target.</typeparam>
    /// <param name="validator">FluentValidation validator instance.</param>
    /// <param name="target">The target to validate.</param>
    /// <param name="propertyName">The name of the property to validate.</param>
    public static ValidationResult ValidateProperty<T>(this IValidator<T> validator, T target, string propertyName)
        where T : class
    {
        // Missing inputs give an empty result, which reads as valid. Callers cannot tell a skipped
        // check from a passing one.
        if (validator == null || target == null || propertyName.IsNullOrEmpty())
        {
            return new ValidationResult();
        }

        // The whole validator runs, and only failures whose PropertyName matches exactly,
        // case-sensitively, are kept. The suffix and CustomState matching of ForProperty is not
        // used here.
        return new ValidationResult(validator.Validate(target).Errors.Where(x => x.PropertyName == propertyName));
    }

    /// <summary>
    /// Validates a property of a given target using the specified FluentValidation validator.
    /// </summary>
    /// <typeparam name="T">Type of the validation target.</typeparam>
    /// <param name="validator">FluentValidation validator instance.</param>
    /// <param name="target">The target to validate.</param>
    /// <param name="propertyName">The name of the property to validate.</param>
    public static async Task<ValidationResult> ValidatePropertyAsync<T>(this IValidator<T> validator, T target, string propertyName)
        where T : class
    {
        if (validator == null || target == null || propertyName.IsNullOrEmpty())
        {
            return new ValidationResult();
        }

        // Same filter as ValidateProperty, applied once the asynchronous rules complete.
        return new ValidationResult(
            (await validator.ValidateAsync(target)).Errors.Where(validationFailure => validationFailure.PropertyName == propertyName));
    }

    /// <summary>
    /// Convenience method to add a ValidationFailure with Error.
    /// </summary>
    /// <param name="list"></param>
    /// <param name="propertyName"></param>
    /// <param name="message"></param>
    /// <returns></returns>
    public static IList<ValidationFailure> Add(this IList<ValidationFailure> list, string propertyName, string message)
    {
        Ensure.Any.IsNotNull(list, nameof(list));

        // Severity stays at the FluentValidation default of Error.
        list.Add(new ValidationFailure(propertyName, message));
        return list;
    }

    /// <summary>
    /// Returns True if the given property is valid, or no messages are present, false otherwise
    /// </summary>
    /// <param name="validationResult"></param>
    /// <param name="propertyName"></param>
    /// <returns></returns>
    public static bool IsValid(this ValidationResult validationResult, string propertyName)
    {
        // Severity is not checked, so a property with only warnings counts as not valid here.
        return validationResult.ErrorMessages(propertyName).IsNullOrEmpty();
    }

    /// <summary>
    /// Combine validation results ErrorMessages together into a line break separated string.
    /// </summary>
    /// <param name="validationResult"></param>
    /// <returns></returns>
    public static string ErrorMessages(this ValidationResult validationResult)
    {
        if (validationResult != null &&
            validationResult.Errors.Any())
        {
            // Each failure is joined through ValidationFailure.ToString, which gives its
            // ErrorMessage.
            return string.Join(Environment.NewLine, validationResult.Errors);
        }

        return string.Empty;
    }

    public static string FirstErrorMessagesOrDefault(this ValidationResult validationResult)
    {
        // FluentValidation's IsValid also counts warnings, so the first message returned can be a
        // warning.
        if (validationResult == null || validationResult.IsValid)
        {
            return string.Empty;
        }

        var first = validationResult.Errors.FirstOrDefault();
        return first?.ErrorMessage ?? string.Empty;
    }

    /// <summary>
    /// Filters all errors for this property.
    /// </summary>
    /// <param name="source"></param>
    /// <param name="propertyName"></param>
    /// <returns></returns>
    public static ValidationResult ForProperty(this ValidationResult source, string propertyName)
    {
        Ensure.Any.IsNotNull(source, nameof(source));

        if (propertyName.IsNullOrEmpty())
        {
            return source;
        }

        // A failure matches by exact name, by a dotted suffix, or by CustomState. "Name" matches
        // "Name" and "Parameter.Name" but not "FirstName". A null or empty propertyName returns
        // source itself.
        return new ValidationResult(
            source.Errors.Where(x => x.PropertyName.Equals(propertyName, StringComparison.Ordinal) ||
                                     x.PropertyName?.EndsWith($".{propertyName}", StringComparison.Ordinal) == true ||
                                     x.CustomState?.Equals(propertyName) == true));
    }

    /// <summary>
    /// Filters all errors to just the properties listed.
    /// </summary>
    /// <param name="source"></param>
    /// <param name="properties"></param>
    /// <returns></returns>
    public static ValidationResult ForProperties(this ValidationResult source, ICollection<string> properties)
    {
        Ensure.Any.IsNotNull(source, nameof(source));
        Ensure.Any.IsNotNull(properties, nameof(properties));

        // Uses the same matching as ForProperty against any listed name. An empty collection keeps
        // nothing.
        return new ValidationResult(source.Errors.Where(error =>
            properties.Contains(error.CustomState) ||
            properties.Contains(error.PropertyName, StringComparer.Ordinal) ||
            properties.Any(property => error.PropertyName.EndsWith($".{property}", StringComparison.Ordinal))));
    }

    /// <summary>
    /// Validation state comes back as items that match a state.
    /// </summary>
    /// <param name="source"></param>
    /// <param name="state"></param>
    /// <returns></returns>
    public static ValidationResult WithState(this ValidationResult source, object state)
    {
        EnsureArg.IsNotNull(source, nameof(source));

        // object.Equals compares by value, so a boxed value type matches an equal value that was
        // stored as CustomState.
        var errors = source.Errors?.Where(x => Equals(x.CustomState, state))
                           .ToList();

        if (errors == null || !errors.Any())
        {
            return new ValidationResult();
        }

        return new ValidationResult(errors);
    }

    /// <summary>
    /// Returns a concatenated string of all error messages for a given propertyName of the
    /// validationResult.
    /// </summary>
    /// <param name="validationResult"></param>
    /// <param name="propertyName"></param>
    /// <returns></returns>
    public static string ErrorMessages(this ValidationResult validationResult,
                                       string propertyName)
    {
        Ensure.Any.IsNotNull(validationResult, nameof(validationResult));

        return string.Join(Environment.NewLine,
                           validationResult
                               .GetErrors(propertyName)
                               .Select(x => $"{x}"));
    }

    /// <summary>
    /// Returns all errors for the given propertyName of the
    /// validationResult.
    /// </summary>
    /// <remarks>
    /// Property name can be nameof(SomeClass.SomeProperty) or nameof(SomeClass)+"."+nameof(SomeClass.SomeProperty)
    /// or the custom state
    /// </remarks>
    public static IEnumerable<string> GetErrors(this ValidationResult validationResult,
                                                string propertyName)
    {
        if (validationResult == null ||
            propertyName.IsNullOrEmpty())
        {
            return Array.Empty<string>();
        }

        // Matching works as in ForProperty, across all severities. A null result or an empty name
        // gives no messages.
        return validationResult
               .Errors
               .Where(x => x.PropertyName == propertyName ||
                           x.PropertyName.EndsWith($".{propertyName}", StringComparison.Ordinal) ||
                           x.CustomState?.Equals(propertyName) == true)
               .Select(x => x.ErrorMessage);
    }

    /// <summary>
    /// Use this function in a custom validator to add a warning to this property
    /// </summary>
    public static void AddWarning<T>(this ValidationContext<T> context, string property, string message, object customState = null)
    {
        Ensure.Any.IsNotNull(context, nameof(context));

        var failure = new ValidationFailure(property, message)
        {
            Severity = Severity.Warning,
            CustomState = customState
        };

        context.AddFailure(failure);
    }

    /// <summary>
    /// Use this function in a custom validator to add a warning to this object
    /// </summary>
    public static void AddWarning<T>(this ValidationContext<T> context, string message, object customState = null)
    {
        Ensure.Any.IsNotNull(context, nameof(context));

        // With an empty property name, ForProperty and GetErrors can find this failure only
        // through its CustomState.
        var failure = new ValidationFailure(string.Empty, message)
        {
            Severity = Severity.Warning,
            CustomState = customState
        };

        context.AddFailure(failure);
    }

    /// <summary>
    /// Use this function in a custom validator to add an error to this object
    /// </summary>
    public static void AddError<T>(this ValidationContext<T> context, string message, object customState = null)
    {
        Ensure.Any.IsNotNull(context, nameof(context));

        // As with the object-level warning, only CustomState can tie this failure to a property
        // filter.
        var failure = new ValidationFailure(string.Empty, message)
        {
            Severity = Severity.Error,
            CustomState = customState
        };

        context.AddFailure(failure);
    }

    /// <summary>
    /// Use this function in a custom validator to add an error to this property
    /// </summary>
    /// <param name="context"></param>
    /// <param name="propertyName"></param>
    /// <param name="message"></param>
    /// <param name="customState"></param>
    public static void AddError<T>(this ValidationContext<T> context, string propertyName, string message, object customState = null)
    {
        Ensure.Any.IsNotNull(context, nameof(context));

        var failure = new ValidationFailure(propertyName, message)
        {
            Severity = Severity.Error,
            CustomState = customState
        };

        context.AddFailure(failure);
    }
}
