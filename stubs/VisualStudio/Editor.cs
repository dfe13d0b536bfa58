// Stand-in for Visual Studio's windows and text editor (EnvDTE Window, Document, TextDocument, TextSelection): an
// opened file is held as text with a selection; every edit is written straight back to the file.
using System;
using System.IO;
using EnvDTE;

namespace VSStandIn
{
    public class VsWindow
    {
        readonly Dte dte;
        readonly VsDocument document;

        public VsWindow(Dte dte, VsDocument document)
        {
            this.dte = dte;
            this.document = document;
            Caption = document == null ? "" : document.Name;
        }

        public string Caption { get; set; }

        /// <summary>The main window's handle is the handle of the IDE's form, so dialogs can use it as owner.</summary>
        public IntPtr HWnd
        {
            get { return dte.MainForm.Handle; }
        }

        public VsDocument Document
        {
            get { return document; }
        }

        public void Activate()
        {
            dte.ActiveWindowObj = this;
        }
    }

    public class VsDocument
    {
        readonly VsProjectItem item;
        VsTextDocument text;

        public VsDocument(VsProjectItem item)
        {
            this.item = item;
        }

        public string Name
        {
            get { return item.Name; }
        }

        public string FullName
        {
            get { return item.Path; }
        }

        /// <summary>
        /// The model kind is ignored, so every call gives the text model, whereas Visual Studio's
        /// Document.Object returns the object for the kind asked for.
        /// </summary>
        public object Object(string modelKind)
        {
            if (text == null)
                text = new VsTextDocument(item.Path);
            return Forwarder.Wrap<TextDocument>(text);
        }
    }

    public class VsTextDocument
    {
        public readonly string Path;
        public string Text;
        readonly VsTextSelection selection;

        public VsTextDocument(string path)
        {
            Path = path;
            Text = File.ReadAllText(path);
            selection = new VsTextSelection(this);
        }

        public VsTextSelection Selection
        {
            get { return selection; }
        }

        public string NewLineText
        {
            get { return Text.Contains("\r\n") ? "\r\n" : "\n"; }
        }

        internal void Replace(int start, int length, string value)
        {
            Text = Text.Substring(0, start) + value + Text.Substring(start + length);
            // Each edit is saved to disk at once, unlike Visual Studio, which changes only the
            // open buffer and leaves the file unchanged until the document is saved.
            File.WriteAllText(Path, Text);
        }
    }

    /// <summary>A selection from an anchor to an active point (character offsets); lines count from 1.</summary>
    public class VsTextSelection
    {
        readonly VsTextDocument doc;
        int anchor, active;

        public VsTextSelection(VsTextDocument doc)
        {
            this.doc = doc;
        }

        int Start { get { return Math.Min(anchor, active); } }
        int End { get { return Math.Max(anchor, active); } }

        public void SelectAll()
        {
            anchor = 0;
            active = doc.Text.Length;
        }

        public bool FindText(string pattern, int findOptions)
        {
            // Only the match-case, whole-word and from-start options are read; regular-expression,
            // wildcard and backward searches are treated as a plain forward search, unlike Visual
            // Studio.
            StringComparison cmp = (findOptions & (int)vsFindOptions.vsFindOptionsMatchCase) != 0 ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            bool wholeWord = (findOptions & (int)vsFindOptions.vsFindOptionsMatchWholeWord) != 0;
            int from = (findOptions & (int)vsFindOptions.vsFindOptionsFromStart) != 0 ? 0 : End;
            for (int at = doc.Text.IndexOf(pattern, from, cmp); at >= 0; at = doc.Text.IndexOf(pattern, at + 1, cmp))
            {
                if (wholeWord && (IsWordEdge(at - 1, pattern[0]) || IsWordEdge(at + pattern.Length, pattern[pattern.Length - 1])))
                    continue;
                anchor = at;
                active = at + pattern.Length;
                return true;
            }
            return false;
        }

        // true when the character at i would join a word that the pattern starts or ends with
        bool IsWordEdge(int i, char patternEnd)
        {
            return i >= 0 && i < doc.Text.Length && IsWord(patternEnd) && IsWord(doc.Text[i]);
        }

        static bool IsWord(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_';
        }

        public void StartOfLine(vsStartOfLineOptions where, bool extend)
        {
            // The where argument is ignored, so this always goes to the first column, whereas
            // Visual Studio's first-text option stops at the line's first non-blank character.
            active = doc.Text.LastIndexOf('\n', Math.Max(active - 1, 0)) + 1;
            if (active > 0 && doc.Text[active - 1] != '\n') active = 0;
            if (!extend) anchor = active;
        }

        public void EndOfLine(bool extend)
        {
            int nl = doc.Text.IndexOf('\n', active);
            active = nl < 0 ? doc.Text.Length : (nl > 0 && doc.Text[nl - 1] == '\r' ? nl - 1 : nl);
            if (!extend) anchor = active;
        }

        public string Text
        {
            get { return doc.Text.Substring(Start, End - Start); }
            set
            {
                int start = Start;
                doc.Replace(start, End - start, value);
                anchor = active = start + value.Length;
            }
        }

        public int BottomLine
        {
            get { return LineOf(End); }
        }

        public void GotoLine(int line, bool select)
        {
            int at = 0;
            for (int n = 1; n < line && at >= 0; n++)
            {
                at = doc.Text.IndexOf('\n', at);
                at = at < 0 ? -1 : at + 1;
            }
            active = at < 0 ? doc.Text.Length : at;
            if (!select) anchor = active;
        }

        public void NewLine(int count)
        {
            for (int i = 0; i < count; i++)
                Insert(doc.NewLineText, (int)vsInsertFlags.vsInsertFlagsCollapseToEnd);
        }

        public void Insert(string text, int flags)
        {
            int start = Start;
            doc.Replace(start, End - start, text);
            anchor = start;
            active = start + text.Length;
            if ((flags & (int)vsInsertFlags.vsInsertFlagsContainNewText) == 0)
                anchor = active = (flags & (int)vsInsertFlags.vsInsertFlagsCollapseToStart) != 0 ? start : start + text.Length;
        }

        int LineOf(int offset)
        {
            int line = 1;
            for (int i = 0; i < offset && i < doc.Text.Length; i++)
                if (doc.Text[i] == '\n') line++;
            return line;
        }
    }
}
