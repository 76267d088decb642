namespace PriteTia.Interfaces
{
    /// <summary>
    /// The caller passes itself as the ILoadAware to both Show and Hide.
    /// </summary>
    public interface ILoadingDialogService
    {
        /// <summary>
        /// Releases resource to hide the loading dialog
        /// </summary>
        void Hide(ILoadAware loadAware);

        /// <summary>
        /// Requests resource to display loading dialog
        /// </summary>
        void Show(ILoadAware loadAware);

        /// <summary>
        /// Gets whether or not hiding the dialog has been requested.
        /// </summary>
        bool HideCalled { get; }
    }
}
