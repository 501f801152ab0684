// Stand-in for AvalonEdit's TextDocument (AvalonEdit is not served): only the text the Sequence page reads and writes,
// written from its callers (SequenceViewModel: `new TextDocument { Text = ... }`, `Document.Text`).
using System;

namespace ICSharpCode.AvalonEdit.Document
{
    /// <summary>
    /// The text shown and edited in a <see cref="TextEditor"/>.
    /// </summary>
    public class TextDocument
    {
        #region Fields

        private string _Text = string.Empty;

        #endregion Fields

        #region Events

        /// <summary>
        /// Raised after <see cref="Text"/> changed.
        /// </summary>
        public event EventHandler TextChanged;

        #endregion Events

        #region Constructors

        public TextDocument()
        {
        }

        public TextDocument(string initialText)
        {
            _Text = initialText ?? string.Empty;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// The whole text of the document.
        /// </summary>
        public string Text
        {
            get { return _Text; }
            set
            {
                value = value ?? string.Empty;
                if (_Text != value)
                {
                    _Text = value;
                    TextChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Length of the text.
        /// </summary>
        public int TextLength
        {
            get { return _Text.Length; }
        }

        #endregion Properties
    }
}
