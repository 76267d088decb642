/*
 * Adds a submit toolbar item bound to the view model's submit command once the view model is set,
 * and removes it when the view model reports the feedback as submitted. On the first focus of
 * either editor its text is cleared, and taps elsewhere move focus into the email or message
 * editor.
 */
using System.ComponentModel;
using PriteTia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.StyleSheets;

namespace PriteTia.Views
{
    public partial class FeedbackPage : BasePage<FeedbackPageViewModel>
    {
        /// <summary>
        /// Shared by both editors, so only the first editor focused is cleared and the other keeps
        /// its text.
        /// </summary>
        private bool _editorFirstEdit = true;
        private ToolbarItem _submitToolbarItem;

        public FeedbackPage()
        {
            InitializeComponent();
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            // Kept in a field so this same item can be found and removed after submission.
            _submitToolbarItem = new ToolbarItem
            {
                Text = Copy.Submit,
                Command = this.ViewModel.SubmitFormCommand
            };
            this.ToolbarItems.Add(_submitToolbarItem);
        }

        protected override void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnViewModelPropertyChanged(sender, e);
            // Acts only when FeedbackSubmitted changes and is now true; a change back to false
            // does nothing.
            if (e.PropertyName == nameof(this.ViewModel.FeedbackSubmitted) && ViewModel.FeedbackSubmitted)
            {
                FbEmailEditor.Unfocus();
                FbMessageEditor.Unfocus();
                if (ToolbarItems.Contains(_submitToolbarItem))
                {
                    ToolbarItems.Remove(_submitToolbarItem);
                }
            }
        }

        void HandleFocused(object sender, FocusEventArgs e)
        {
            var view = e.VisualElement;
            if (view is Editor editor && _editorFirstEdit)
            {
                editor.Focus();
                // Queued on the main thread, so the flag reset and clearing run after the current
                // focus event has been handled.
                Device.BeginInvokeOnMainThread(() =>
                {
                    _editorFirstEdit = false;
                    editor.Text = string.Empty;
                });
            }
        }

        void EmailTapped(object sender, System.EventArgs e)
        {
            FbEmailEditor.Focus();
        }

        void MessageTapped(object sender, System.EventArgs e)
        {
            FbMessageEditor.Focus();
        }
    }
}
