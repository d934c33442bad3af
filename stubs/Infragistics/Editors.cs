// Stand-in for the Infragistics WPF editors (Infragistics.Controls.Editors and Infragistics.Windows.Editors; not
// served by any registry here): value editors over WPF's TextBox/ComboBox/Slider, the syntax editor over a
// TextBox showing a TextDocument, and the rich text editor, with only the members RunbookStudio sets or calls.
using System;
using System.Collections;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Infragistics.Documents;
using Infragistics.Documents.RichText;

namespace Infragistics.Controls.Editors
{
    /// <summary>A text box holding a typed Value; ValueChanged follows it.</summary>
    public abstract class ValueInput : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(object), typeof(ValueInput),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(ValueChanged), RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(ValueInput));

        private bool _updating;

        protected ValueInput()
        {
            TextChanged += (sender, e) =>
            {
                if (_updating)
                    return;
                _updating = true;
                try
                {
                    Value = ParseText(Text);
                }
                finally
                {
                    _updating = false;
                }
            };
        }

        public object Value
        {
            get => GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        /// <summary>Typing inserts (true) or overwrites (false).</summary>
        public bool InsertMode { get; set; } = true;

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add => AddHandler(ValueChangedEvent, value);
            remove => RemoveHandler(ValueChangedEvent, value);
        }

        protected abstract object ParseText(string text);

        protected virtual string FormatValue(object value) => Convert.ToString(value, CultureInfo.CurrentCulture);

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var input = (ValueInput)d;
            if (!input._updating)
            {
                input._updating = true;
                try
                {
                    input.Text = input.FormatValue(e.NewValue);
                }
                finally
                {
                    input._updating = false;
                }
            }
            input.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }
    }

    /// <summary>A number editor; Value is a double, or null while the text is not a number.</summary>
    public class XamNumericInput : ValueInput
    {
        protected override object ParseText(string text)
        {
            return double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out double number) ? number : (object)null;
        }
    }

    /// <summary>Free text under a mask; Value is the text.</summary>
    public class XamMaskedInput : ValueInput
    {
        /// <summary>
        /// This stub applies no mask, so any text is taken as the Value, unlike the Infragistics
        /// masked input, which holds typed characters to its Mask.
        /// </summary>
        protected override object ParseText(string text) => text;
    }

    /// <summary>A date editor; Value and DateValue are the date, or null.</summary>
    public class XamDateTimeInput : ValueInput
    {
        public DateTime? DateValue
        {
            get => Value as DateTime?;
            set => Value = value;
        }

        protected override object ParseText(string text)
        {
            return DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime date) ? date : (object)null;
        }

        protected override string FormatValue(object value) => (value as DateTime?)?.ToString("d", CultureInfo.CurrentCulture) ?? string.Empty;
    }

    public class XamComboEditor : ComboBox
    {
    }

    public class XamSliderNumericThumb : Thumb
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(double), typeof(XamSliderNumericThumb),
            new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public double Value
        {
            get => (double)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }
    }

    /// <summary>A slider whose thumbs are the children in XAML.</summary>
    [System.Windows.Markup.ContentProperty(nameof(Thumbs))]
    public class XamNumericRangeSlider : Control
    {
        /// <summary>
        /// This control has no template here, so it draws no track or thumbs and nothing moves the
        /// thumbs' values, unlike the Infragistics range slider, whose thumbs the user drags.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<XamSliderNumericThumb> Thumbs { get; } =
            new System.Collections.ObjectModel.ObservableCollection<XamSliderNumericThumb>();
    }

    /// <summary>The selection in a document view, as snapshot points.</summary>
    public class SelectionManager
    {
        private readonly DocumentView _view;

        internal SelectionManager(DocumentView view)
        {
            _view = view;
        }

        public SnapshotPoint SelectionStart
        {
            get => new SnapshotPoint(_view.CurrentSnapshot, _view.Box.SelectionStart);
            set => _view.Box.Select(value.Offset, Math.Max(0, SelectionEnd.Offset - value.Offset));
        }

        public SnapshotPoint SelectionEnd
        {
            get => new SnapshotPoint(_view.CurrentSnapshot, _view.Box.SelectionStart + _view.Box.SelectionLength);
            set
            {
                int start = _view.Box.SelectionStart;
                _view.Box.Select(Math.Min(start, value.Offset), Math.Abs(value.Offset - start));
            }
        }

        /// <summary>The start of the selection, whichever way it was made.</summary>
        public int SelectionStartNormalized => _view.Box.SelectionStart;

        public int SelectionLength => _view.Box.SelectionLength;
    }

    /// <summary>The view of a document in a XamSyntaxEditor.</summary>
    public class DocumentView
    {
        internal DocumentView(XamSyntaxEditor editor)
        {
            Editor = editor;
            SelectionManager = new SelectionManager(this);
        }

        internal XamSyntaxEditor Editor { get; }

        internal TextBox Box => Editor;

        public TextSnapshot CurrentSnapshot => Editor.Document?.CurrentSnapshot;

        public SelectionManager SelectionManager { get; }
    }

    public class SyntaxEditorSelectionChangedEventArgs : EventArgs
    {
        public SyntaxEditorSelectionChangedEventArgs(DocumentView documentView)
        {
            DocumentView = documentView;
        }

        public DocumentView DocumentView { get; }
    }

    /// <summary>A code editor showing a TextDocument; edits in the box go to the document.</summary>
    public class XamSyntaxEditor : TextBox
    {
        public static readonly DependencyProperty DocumentProperty = DependencyProperty.Register(
            nameof(Document), typeof(TextDocument), typeof(XamSyntaxEditor), new PropertyMetadata(null, OnDocumentChanged));

        /// <summary>
        /// Only stored in this stub, where the text is not scaled, while the Infragistics syntax
        /// editor zooms its text by this level.
        /// </summary>
        public static readonly DependencyProperty ZoomLevelProperty = DependencyProperty.Register(
            nameof(ZoomLevel), typeof(double), typeof(XamSyntaxEditor),
            new FrameworkPropertyMetadata(1d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        private bool _updating;

        public XamSyntaxEditor()
        {
            AcceptsReturn = true;
            AcceptsTab = true;
            ActiveDocumentView = new DocumentView(this);
            base.SelectionChanged += (sender, e) =>
                SelectionChanged?.Invoke(this, new SyntaxEditorSelectionChangedEventArgs(ActiveDocumentView));
            TextChanged += (sender, e) =>
            {
                if (_updating || Document == null)
                    return;
                _updating = true;
                try
                {
                    Document.Replace(Text, 0, Document.CurrentSnapshot.Length);
                }
                finally
                {
                    _updating = false;
                }
            };
        }

        public TextDocument Document
        {
            get => (TextDocument)GetValue(DocumentProperty);
            set => SetValue(DocumentProperty, value);
        }

        public double ZoomLevel
        {
            get => (double)GetValue(ZoomLevelProperty);
            set => SetValue(ZoomLevelProperty, value);
        }

        public DocumentView ActiveDocumentView { get; }

        public new event EventHandler<SyntaxEditorSelectionChangedEventArgs> SelectionChanged;

        private static void OnDocumentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var editor = (XamSyntaxEditor)d;
            if (e.OldValue is TextDocument oldDocument)
                oldDocument.TextChanged -= editor.OnDocumentTextChanged;
            if (e.NewValue is TextDocument newDocument)
                newDocument.TextChanged += editor.OnDocumentTextChanged;
            editor.ShowDocument();
        }

        private void OnDocumentTextChanged(object sender, Infragistics.Documents.TextChangedEventArgs e) => ShowDocument();

        private void ShowDocument()
        {
            if (_updating)
                return;
            _updating = true;
            try
            {
                Text = Document?.CurrentSnapshot.GetText() ?? string.Empty;
            }
            finally
            {
                _updating = false;
            }
        }
    }

    /// <summary>Shows a RichTextDocument (as its plain text, read-only here).</summary>
    public class XamRichTextEditor : TextBox
    {
        /// <summary>
        /// This stub shows only the document's plain text and writes no edits back to it, unlike
        /// the Infragistics rich text editor, which shows the formatting and edits the document.
        /// </summary>
        public static readonly DependencyProperty DocumentProperty = DependencyProperty.Register(
            nameof(Document), typeof(RichTextDocument), typeof(XamRichTextEditor), new PropertyMetadata(null, OnDocumentChanged));

        public RichTextDocument Document
        {
            get => (RichTextDocument)GetValue(DocumentProperty);
            set => SetValue(DocumentProperty, value);
        }

        private static void OnDocumentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var editor = (XamRichTextEditor)d;
            if (e.OldValue is RichTextDocument oldDocument)
                oldDocument.ContentChanged -= editor.OnContentChanged;
            if (e.NewValue is RichTextDocument newDocument)
                newDocument.ContentChanged += editor.OnContentChanged;
            editor.OnContentChanged(editor, EventArgs.Empty);
        }

        private void OnContentChanged(object sender, EventArgs e)
        {
            Text = Document?.GetPlainText() ?? string.Empty;
        }
    }
}

namespace Infragistics.Windows.Editors
{
    /// <summary>A date/time editor; Value is the DateTime (or, for a time mask, the TimeSpan) typed, or null.</summary>
    public class XamDateTimeEditor : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(object), typeof(XamDateTimeEditor),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(ValueChanged), RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(XamDateTimeEditor));

        private bool _updating;

        public XamDateTimeEditor()
        {
            TextChanged += (sender, e) =>
            {
                if (_updating)
                    return;
                object value = ParseText(Text, out bool valid);
                IsValueValid = valid;
                if (!valid)
                {
                    EditModeValidationError?.Invoke(this, new Events.EditModeValidationErrorEventArgs(this));
                    return;
                }
                _updating = true;
                try
                {
                    Value = value;
                }
                finally
                {
                    _updating = false;
                }
            };
        }

        public object Value
        {
            get => GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public DateTime? DateValue
        {
            get => Value as DateTime?;
            set => Value = value;
        }

        public bool IsValueValid { get; private set; } = true;

        /// <summary>
        /// Only stored in this stub, where typing always inserts as in a plain TextBox, while the
        /// Infragistics editor overwrites characters when this is false.
        /// </summary>
        public bool InsertMode { get; set; } = true;

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add => AddHandler(ValueChangedEvent, value);
            remove => RemoveHandler(ValueChangedEvent, value);
        }

        public event EventHandler<Events.EditModeValidationErrorEventArgs> EditModeValidationError;

        private static object ParseText(string text, out bool valid)
        {
            valid = true;
            if (string.IsNullOrWhiteSpace(text))
                return null;
            // This stub decides between a date and a time from the text alone, taking a date only
            // when the text holds '/', '-' or '.', whereas the Infragistics editor reads input
            // through its Mask.
            if (DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime date) && text.IndexOfAny(new[] { '/', '-', '.' }) >= 0)
                return date;
            if (TimeSpan.TryParse(text, CultureInfo.CurrentCulture, out TimeSpan time))
                return time;
            valid = false;
            return null;
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var editor = (XamDateTimeEditor)d;
            if (!editor._updating)
            {
                editor._updating = true;
                try
                {
                    editor.Text = e.NewValue is DateTime date ? date.ToString("d", CultureInfo.CurrentCulture)
                        : e.NewValue is TimeSpan time ? time.ToString("c", CultureInfo.CurrentCulture)
                        : string.Empty;
                    editor.IsValueValid = true;
                }
                finally
                {
                    editor._updating = false;
                }
            }
            editor.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }
    }
}

namespace Infragistics.Windows.Editors.Events
{
    public class EditModeValidationErrorEventArgs : EventArgs
    {
        public EditModeValidationErrorEventArgs(XamDateTimeEditor editor)
        {
            Editor = editor;
        }

        public XamDateTimeEditor Editor { get; }
    }
}
