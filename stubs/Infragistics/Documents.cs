// Stand-in for Infragistics' text document model (Infragistics.Documents, used by XamSyntaxEditor; not served by
// any registry here): a plain text document with snapshots, line/character locations and a TextChanged event,
// with only the members RunbookStudio calls.
using System;
using System.Collections.Generic;
using Infragistics.Documents.Parsing;

namespace Infragistics.Documents
{
    /// <summary>An offset in one snapshot of a document.</summary>
    public struct SnapshotPoint
    {
        public SnapshotPoint(TextSnapshot snapshot, int offset)
        {
            Snapshot = snapshot;
            Offset = offset;
        }

        public TextSnapshot Snapshot { get; }

        public int Offset { get; }

        public static SnapshotPoint FromTextLocation(TextLocation location, TextSnapshot snapshot)
        {
            return new SnapshotPoint(snapshot, snapshot.OffsetFromLocation(location));
        }
    }

    /// <summary>The text of a document at one moment; documents change by producing new snapshots.</summary>
    public sealed class TextSnapshot
    {
        private readonly string _text;
        private readonly List<int> _lineStarts = new List<int> { 0 };

        internal TextSnapshot(TextDocument document, string text)
        {
            Document = document;
            _text = text ?? string.Empty;
            for (int i = 0; i < _text.Length; i++)
            {
                if (_text[i] == '\n')
                    _lineStarts.Add(i + 1);
            }
        }

        public TextDocument Document { get; }

        public int Length => _text.Length;

        public string GetText() => _text;

        public string GetText(int start, int length) => _text.Substring(start, length);

        public TextLocation LocationFromOffset(int offset)
        {
            offset = Math.Max(0, Math.Min(offset, _text.Length));
            int line = _lineStarts.BinarySearch(offset);
            if (line < 0)
                line = ~line - 1;
            return new TextLocation(line, offset - _lineStarts[line]);
        }

        public int OffsetFromLocation(TextLocation location)
        {
            int line = Math.Max(0, Math.Min(location.Line, _lineStarts.Count - 1));
            return Math.Min(_lineStarts[line] + Math.Max(0, location.Character), _text.Length);
        }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(TextSnapshot before, TextSnapshot after)
        {
            Before = before;
            After = after;
        }

        internal TextSnapshot Before { get; }

        internal TextSnapshot After { get; }
    }

    /// <summary>A text document edited through InitializeText, Delete and Replace.</summary>
    public class TextDocument
    {
        public TextDocument()
        {
            CurrentSnapshot = new TextSnapshot(this, string.Empty);
        }

        public TextSnapshot CurrentSnapshot { get; private set; }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        /// <summary>Replaces the whole text (no undo history is kept here).</summary>
        public void InitializeText(string text)
        {
            SetText(text ?? string.Empty);
        }

        public bool Delete()
        {
            return Delete(0, CurrentSnapshot.Length);
        }

        public bool Delete(int start, int length)
        {
            return Replace(string.Empty, start, length);
        }

        public bool Replace(string text, int start, int length)
        {
            string current = CurrentSnapshot.GetText();
            if (start < 0 || length < 0 || start + length > current.Length)
                return false;
            SetText(current.Substring(0, start) + (text ?? string.Empty) + current.Substring(start + length));
            return true;
        }

        public void ClearUndoRedoHistory(bool clearUndoHistory)
        {
        }

        private void SetText(string text)
        {
            TextSnapshot before = CurrentSnapshot;
            CurrentSnapshot = new TextSnapshot(this, text);
            TextChanged?.Invoke(this, new TextChangedEventArgs(before, CurrentSnapshot));
        }
    }
}

namespace Infragistics.Documents.Parsing
{
    /// <summary>A line (0-based) and character (0-based) in a snapshot.</summary>
    public struct TextLocation
    {
        public TextLocation(int line, int character)
        {
            Line = line;
            Character = character;
        }

        public int Line { get; }

        public int Character { get; }
    }
}
