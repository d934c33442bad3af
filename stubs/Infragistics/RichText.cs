// Stand-in for Infragistics' rich text document model (Infragistics.Documents.RichText, shown by
// XamRichTextEditor; not served by any registry here): a tree of paragraph and run nodes with character
// settings, with only the members RunbookStudio calls.
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Media;

namespace Infragistics.Documents.RichText
{
    /// <summary>RunbookStudio's code names the point unit both ways.</summary>
    public enum ExtentUnitType
    {
        Points,
        Point = Points
    }

    public struct Extent
    {
        public Extent(double value, ExtentUnitType unitType)
        {
            Value = value;
            UnitType = unitType;
        }

        public double Value { get; }

        public ExtentUnitType UnitType { get; }
    }

    public class ColorInfo
    {
        public ColorInfo(Color color)
        {
            Color = color;
        }

        public Color Color { get; }

        public static implicit operator ColorInfo(Color color) => new ColorInfo(color);
    }

    /// <summary>A font, by name.</summary>
    public class RichTextFont
    {
        public RichTextFont(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public static implicit operator RichTextFont(string name) => name == null ? null : new RichTextFont(name);
    }

    public class FontSettings
    {
        /// <summary>Font for ASCII characters.</summary>
        public RichTextFont Ascii { get; set; }
    }

    public class CharacterSettings
    {
        public ColorInfo Color { get; set; }

        public Extent? FontSize { get; set; }

        public FontSettings FontSettings { get; set; }
    }

    public class DocumentSettings
    {
        public ColorInfo Background { get; set; }
    }

    /// <summary>A node of the document tree.</summary>
    public abstract class NodeBase
    {
        protected NodeBase()
        {
            ChildNodes = new NodeCollection(this);
        }

        public NodeBase Parent { get; internal set; }

        /// <summary>The nodes under this one (empty for a run).</summary>
        public NodeCollection ChildNodes { get; }

        public virtual string GetText() => string.Concat(ChildNodes.Select(x => x.GetText()));
    }

    public class NodeCollection : Collection<NodeBase>
    {
        private readonly NodeBase _owner;

        internal NodeCollection(NodeBase owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, NodeBase item)
        {
            item.Parent = _owner;
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, NodeBase item)
        {
            item.Parent = _owner;
            base.SetItem(index, item);
        }
    }

    /// <summary>A node holding other nodes.</summary>
    public abstract class ContainerNode : NodeBase
    {
        /// <summary>The span of all the text under this node.</summary>
        public DocumentSpan GetDocumentSpan() => new DocumentSpan(this);
    }

    public class ParagraphNode : ContainerNode
    {
    }

    public class BodyNode : ContainerNode
    {
    }

    /// <summary>A run of text with one set of character settings.</summary>
    public class RunNode : NodeBase
    {
        private string _text = string.Empty;

        public CharacterSettings Settings { get; set; }

        public void SetText(string text)
        {
            _text = text ?? string.Empty;
        }

        public override string GetText() => _text;
    }

    public class RootNode : NodeBase
    {
        public BodyNode Body { get; } = new BodyNode();

        public DocumentSettings Settings { get; set; }

        public override string GetText() => Body.GetText();
    }

    /// <summary>The nodes under one container.</summary>
    public sealed class DocumentSpan
    {
        internal DocumentSpan(ContainerNode container)
        {
            Container = container;
        }

        internal ContainerNode Container { get; }
    }

    public class RichTextDocument
    {
        public RootNode RootNode { get; } = new RootNode();

        public event EventHandler ContentChanged;

        /// <summary>Removes the nodes of the span.</summary>
        public void Delete(DocumentSpan span)
        {
            span?.Container.ChildNodes.Clear();
            OnContentChanged();
        }

        /// <summary>Replaces the content with plain text, one paragraph per line.</summary>
        public void SetPlainText(string text)
        {
            RootNode.Body.ChildNodes.Clear();
            foreach (string line in (text ?? string.Empty).Replace("\r\n", "\n").Split('\n'))
            {
                var run = new RunNode();
                run.SetText(line);
                var paragraph = new ParagraphNode();
                paragraph.ChildNodes.Add(run);
                RootNode.Body.ChildNodes.Add(paragraph);
            }
            OnContentChanged();
        }

        public string GetPlainText() => string.Join(Environment.NewLine, RootNode.Body.ChildNodes.Select(x => x.GetText()));

        protected internal void OnContentChanged() => ContentChanged?.Invoke(this, EventArgs.Empty);
    }
}

namespace Infragistics.Documents.RichText.Rtf
{
    public static class RtfExtensions
    {
        /// <summary>Reads RTF text from the stream as plain text: groups and control words are dropped.</summary>
        public static void LoadFromRtf(this RichTextDocument document, Stream stream)
        {
            string rtf;
            using (var reader = new StreamReader(stream, Encoding.Default, true, 4096, leaveOpen: true))
                rtf = reader.ReadToEnd();

            // Escaped characters (\\, \{, \}) are kept aside while groups and control words are dropped.
            // Line breaks in the RTF source are not text; \par is.
            string text = rtf.Replace(@"\\", "\u0001").Replace(@"\{", "\u0002").Replace(@"\}", "\u0003")
                .Replace("\r", string.Empty).Replace("\n", string.Empty);
            text = Regex.Replace(text, @"\{\\\*[^{}]*\}", string.Empty);
            text = Regex.Replace(text, @"\\par\b ?", "\n");
            text = Regex.Replace(text, @"\\'([0-9a-fA-F]{2})", m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString());
            text = Regex.Replace(text, @"\\[a-zA-Z]+-?\d* ?", string.Empty);
            text = text.Replace("{", string.Empty).Replace("}", string.Empty)
                .Replace('\u0001', '\\').Replace('\u0002', '{').Replace('\u0003', '}');
            document.SetPlainText(text.Trim());
        }
    }
}
