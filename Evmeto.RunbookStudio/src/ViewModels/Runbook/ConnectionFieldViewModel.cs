/*
 * These view models edit one field of a connection. The base class exposes the field's metadata
 * (name, type name, required flag, browser type), a fixed help text, an editable Value and a
 * ValidationResult. ConnectionFieldViewModel offers a list of allowed values: enum names,
 * True/False for bool, or the field's own values. It normalises the initial value to the casing
 * used in that list and provides a Browse command that opens a file or folder dialog.
 * SecureConnectionFieldViewModel holds the value as a SecureString and copies each newly assigned
 * password back into the plain Value.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Security;
using System.Windows;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.ViewModels.Automation;
using Evmeto.RunbookStudio.Services;
using ReactiveUI;
using EnsureThat;
using FluentValidation.Results;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public abstract class ConnectionFieldViewModelBase : ReactiveObject, IConnectionFieldViewModelBase
    {
        private readonly ConnectionField _connectionField;

        private ValidationResult _validationResult;
        private string _value;

        public abstract bool HasValue { get; }

        protected ConnectionFieldViewModelBase(ConnectionField connectionField)
        {
            _connectionField = EnsureArg.IsNotNull(connectionField, nameof(connectionField));
            
            // The help text is built once here, so later changes to the field are not reflected.
            // It has two lines: the type name and the mandatory flag, which is the negation of
            // IsOptional.
            HelpText = FormatHelpText();
        }

        private string FormatHelpText()
        {
            return $"Type: {_connectionField.TypeName}{System.Environment.NewLine}Mandatory: {(!_connectionField.IsOptional).ToYesNoString()}";
        }

        public BrowserType BrowserType => _connectionField.BrowserType;

        public bool IsRequired => !_connectionField.IsOptional;

        public string TypeName => _connectionField.TypeName;

        public string Name => _connectionField.Name;

        public string HelpText { get; }

        public string Value
        {
            get => _value;
            set => this.RaiseAndSetIfChanged(ref _value, value);
        }

        public ValidationResult ValidationResult
        {
            get => _validationResult;
            set => this.RaiseAndSetIfChanged(ref _validationResult, value);
        }
    }

    public class ConnectionFieldViewModel : ConnectionFieldViewModelBase
    {
        /// <summary>
        /// The base class keeps its copy of the field private, so this class stores its own
        /// reference for the browser settings.
        /// </summary>
        private readonly ConnectionField _connectionField;
        private readonly IDialogService _dialogService;
        private readonly List<string> _values;

        public ConnectionFieldViewModel(ConnectionField connectionField, string value, IDialogService dialogService)
            : base(connectionField)
        {
            _dialogService = Ensure.Any.IsNotNull(dialogService, nameof(dialogService));
            _connectionField = EnsureArg.IsNotNull(connectionField);
            
            _values = ListValues(connectionField).ToList();
            
            // A non-empty value is replaced by the list entry that matches it ignoring case, so
            // "true" on a bool field becomes "True". A value with no match is kept as given, and a
            // null or empty value becomes string.Empty.
            Value = value.IsNotNullOrEmpty() ? _values.FirstOrDefault(x => x.Equals(value, System.StringComparison.OrdinalIgnoreCase)) ?? value : string.Empty;
            // Browse can run only when the field has a browser type other than None. A null
            // result, from a cancelled dialog or an unsupported browser type, leaves Value
            // unchanged.
            Browse = ReactiveCommand.Create(() => { var result = ShowBrowser(); if (result != null){ Value = result; } }, this.WhenAnyValue(x => x.BrowserType).Select(x => x != BrowserType.None));
        }

        public override bool HasValue => Value.IsNotNullOrEmpty();

        public ReactiveCommand<Unit, Unit> Browse { get; }

        public IEnumerable<string> Values => _values;

        /// <summary>
        /// Type.GetType with throwOnError false returns null when the name cannot be resolved, and
        /// the field's own Values are then used. For example, "System.Boolean" resolves to bool and
        /// gives True/False.
        /// </summary>
        private static IEnumerable<string> ListValues(ConnectionField connectionField)
        {
            var type = System.Type.GetType(connectionField.TypeName, false);

            if (type != null && type.IsEnum)
            {
                return System.Enum.GetNames(type);
            }

            if (type == typeof(bool))
            {
                return new[] { "True", "False" };
            }

            return connectionField.Values;
        }

        private string ShowBrowser()
        {
            switch (_connectionField.BrowserType)
            {
                case BrowserType.File:
                    return ShowFileBrowser();
                case BrowserType.Folder:
                    return ShowFolderBrowser();
            }

            return null;
        }

        private string ShowFileBrowser()
        {
            // A null result means nothing was chosen. Otherwise only the first returned path is
            // used.
            var files = _dialogService.ShowOpenFileDialog(null, false, _connectionField.FileFilter, null);

            if (files == null)
            {
                return null;
            }

            return files.FirstOrDefault();
        }

        private string ShowFolderBrowser()
        {
            // The folder dialog is passed the current Value as its starting point.
            return _dialogService.ShowOpenFolderDialog(Value);
        }
    }

    public class SecureConnectionFieldViewModel : ConnectionFieldViewModelBase
    {
        private SecureString _password;

        public SecureConnectionFieldViewModel(ConnectionField connectionField, string value) : base(connectionField)
        {
            Value = value;
            // A null value gives an empty SecureString, so HasValue can read Password.Length from
            // the start.
            Password = value?.ConvertToSecureString() ?? new SecureString();

            // Skip(1) ignores the password set above. Value is updated only when a new
            // SecureString is assigned to Password, because changing the existing instance in
            // place raises no change notification. A null password becomes an empty string.
            this.WhenAnyValue(x => x.Password)
                .Skip(1)
                .Select(x => x?.ConvertToUnsecureString() ?? string.Empty)
                .BindTo(this, x => x.Value);
        }

        public override bool HasValue => Password.Length > 0;

        #region "Properties"

        public SecureString Password
        {
            get => _password;
            set => this.RaiseAndSetIfChanged(ref _password, value);
        }

        #endregion
    }
}
