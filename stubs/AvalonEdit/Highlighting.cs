// Stand-in for AvalonEdit's highlighting lookup (AvalonEdit is not served): a definition is looked up by name
// (e.g. "C++" for the C editor of the Sequence page); it only carries its name, the stand-in editor shows plain text.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace ICSharpCode.AvalonEdit.Highlighting
{
    /// <summary>
    /// A syntax highlighting definition.
    /// </summary>
    [TypeConverter(typeof(HighlightingDefinitionTypeConverter))]
    public interface IHighlightingDefinition
    {
        string Name { get; }
    }

    /// <summary>
    /// Looks up highlighting definitions by name.
    /// </summary>
    public class HighlightingManager
    {
        #region Fields

        private static readonly HighlightingManager _Instance = new HighlightingManager();

        private readonly Dictionary<string, IHighlightingDefinition> _Definitions = new Dictionary<string, IHighlightingDefinition>(StringComparer.OrdinalIgnoreCase);

        #endregion Fields

        #region Constructors

        private HighlightingManager()
        {
            foreach (var name in new[] { "C++", "C#", "XML" })
            {
                _Definitions.Add(name, new NamedDefinition(name));
            }
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// The manager holding the built-in definitions.
        /// </summary>
        public static HighlightingManager Instance
        {
            get { return _Instance; }
        }

        /// <summary>
        /// All known definitions.
        /// </summary>
        public IEnumerable<IHighlightingDefinition> HighlightingDefinitions
        {
            get { return _Definitions.Values; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Returns the definition with the given name, or null when there is none.
        /// </summary>
        public IHighlightingDefinition GetDefinition(string name)
        {
            IHighlightingDefinition definition;
            return name != null && _Definitions.TryGetValue(name, out definition) ? definition : null;
        }

        #endregion Methods

        private sealed class NamedDefinition : IHighlightingDefinition
        {
            public NamedDefinition(string name)
            {
                Name = name;
            }

            public string Name { get; }

            public override string ToString()
            {
                return Name;
            }
        }
    }

    /// <summary>
    /// Lets XAML name a definition as a string (SyntaxHighlighting="C++").
    /// </summary>
    public sealed class HighlightingDefinitionTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var name = value as string;
            return name != null ? HighlightingManager.Instance.GetDefinition(name) : base.ConvertFrom(context, culture, value);
        }
    }
}
