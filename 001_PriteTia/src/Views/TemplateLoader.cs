namespace PriteTia.Views
{
    /// <summary>
    /// The fields every code-built page's template loader carries, in the shape XamlC generates:
    /// the elements above the template (template first, page last) and the page that owns it.
    /// Each loader adds a LoadDataTemplate() that builds one item's view.
    /// </summary>
    internal class TemplateLoader<TPage>
    {
        internal object[] parentValues;
        internal TPage root;
    }
}
