using System;
using System.Linq.Expressions;
using EnsureThat;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Validators;
using ReactiveUI;
namespace Evmeto.RunbookStudio.Extensions;

/// <summary>
/// Routes a ViewModel's ValidationResult to a view property, cut down to the failures of one
/// property before the view receives it.
/// </summary>
public static class ValidationBindingExtensions
{
    /// <summary>
    /// Binds a <see cref="ValidationResult"/> of the ViewModel to the View, filtered to the
    /// errors of the given validationProperty.
    /// </summary>
    public static IReactiveBinding<TView, ValidationResult> BindValidation<TViewModel, TView>(
        this TView view,
        TViewModel viewModel,
        Expression<Func<TViewModel, ValidationResult>> vmProperty,
        Expression<Func<TView, ValidationResult>> viewProperty,
        string validationProperty)
        where TViewModel : class
        where TView : class, IViewFor
    {
        // The conversion runs on every change of vmProperty. A null or empty validationProperty
        // passes every failure through unchanged.
        return view.OneWayBind(
                   viewModel,
                   vmProperty,
                   viewProperty,
                   x => x.ForProperty(validationProperty));
    }

    /// <summary>
    /// Sets up binding to update the View with paths to <see cref="IHasValidationResult"/>
    /// elements.
    /// 
    /// ValidationResult is a published property on IHasValidationResult. This method takes the
    /// path of the ViewModel's propertyExpression parameter and delivers the validation for that
    /// path to the control pointed to by controlExpression.
    /// 
    /// Consider the following XAML:
    /// 
    /// <controls:ValidatedTextBox Text="{Binding ViewModel.Component.ActivityParameters.UseDefaultValue, ValidatesOnNotifyDataErrors=True}" />
    ///
    /// and the ViewModel:
    /// 
    /// protected override void ComponentChangedHandler(ViewModelBase component)
    /// {
    ///     if (component != null)
    ///     {
    ///         this.BindValidation(this.ViewModel,
    ///             x => x.Component.ActivityParameters.UseDefaultValue,  // Walks to the *model*
    ///             x => x.UseDefaultValue);                              // Sets the *view*
    ///     }
    /// }
    /// 
    /// The effect is the propertyExpression and controlExpression are bound together.
    /// Results of validation of x => x.Component.ActivityParameters.UseDefaultValue are sent
    /// to the bound control.
    /// </summary>
    public static IReactiveBinding<TView, ValidationResult> BindValidation<TView, TViewModel, TProp, TControl>(
        this TView view,
        TViewModel viewModel,
        Expression<Func<TViewModel, TProp>> propertyExpression,
        Expression<Func<TView, TControl>> controlExpression)
        where TView : class, IViewFor
        where TViewModel : class,
        IHasValidationResult
        where TControl : class,
        IHasValidationResult
    {
        Ensure.Any.IsNotNull(propertyExpression, nameof(propertyExpression));
        Ensure.Any.IsNotNull(controlExpression, nameof(controlExpression));

        // Failures reach the control only when their PropertyName equals this path, ends with "."
        // plus it, or their CustomState equals it.
        var propertyName = ExpressionExtensions.GetPropertyPath(propertyExpression.Body);
        // Adds one member to the control expression, so x => x.UseDefaultValue becomes x =>
        // x.UseDefaultValue.ValidationResult, which is the view property that gets written.
        var ctrlMemberExpression = Expression.Property(
            controlExpression.Body, nameof(IHasValidationResult.ValidationResult));
        var param = Expression.Parameter(typeof(TView));
        var expression =
            Expression.Lambda<Func<TView, ValidationResult>>(ctrlMemberExpression, param);

        // The source is always the ViewModel's whole ValidationResult. The cast makes the lambda
        // an expression tree of the exact type OneWayBind expects.
        return view.OneWayBind(
            viewModel,
            (Expression<Func<TViewModel, ValidationResult>>)(vm => vm.ValidationResult),
            expression,
            x => x.ForProperty(propertyName));
    }

    /// <inheritdoc cref="BindValidation{TViewModel,TView}(TView,TViewModel,Expression{Func{TViewModel,FluentValidation.Results.ValidationResult}},Expression{Func{TView,FluentValidation.Results.ValidationResult}},string)" />
    public static IReactiveBinding<TView, ValidationResult> BindValidation<TView, TControl>(
        this TView view,
        IHasValidationResult viewModel,
        Expression<Func<TView, TControl>> controlExpression,
        string validationProperty)
        where TView : class, IViewFor
        where TControl : class,
        IHasValidationResult
    {
        Ensure.Any.IsNotNull(controlExpression);

        // As in the overload above, the control's ValidationResult is the bound target.
        var ctrlMemberExpression = Expression.Property(
            controlExpression.Body, nameof(IHasValidationResult.ValidationResult));
        var param = Expression.Parameter(typeof(TView));
        var expression =
            Expression.Lambda<Func<TView, ValidationResult>>(ctrlMemberExpression, param);

        // The filter key comes as a string instead of from a property expression. A null or empty
        // key binds every failure.
        return view.OneWayBind(
            viewModel,
            (Expression<Func<IHasValidationResult, ValidationResult>>)(vm => vm.ValidationResult),
            expression,
            x => x.ForProperty(validationProperty));
    }
}
