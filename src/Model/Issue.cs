namespace PrePlotCheck.Model
{
    public class Issue
    {
        /// <summary>
        /// CheckRunner compares this name case-insensitively and sorts it just after whole-drawing
        /// issues and before the paper layouts.
        /// </summary>
        public const string ModelName = "Model";

        /// <summary>
        /// All setters are private, so an issue cannot change after construction.
        /// </summary>
        public Issue(Severity severity, string category, string layout, string message, string hint = null)
        {
            Severity = severity;
            Category = category;
            Layout = layout;
            Message = message;
            Hint = hint;
        }

        public Severity Severity { get; private set; }

        public string Category { get; private set; }

        // Layout name the issue belongs to. Null means it applies to the whole drawing.
        public string Layout { get; private set; }

        public string Message { get; private set; }

        // How to fix it.
        public string Hint { get; private set; }
    }
}
