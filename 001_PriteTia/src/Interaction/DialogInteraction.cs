using System;
using System.Threading.Tasks;

namespace PriteTia.Interaction
{
    /// <summary>
    /// An alert a view model asks its page to show; Callback runs after the alert is closed.
    /// </summary>
    public class DialogInteraction
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string ButtonText { get; set; }
        public Func<Task> Callback { get; set; }
    }
}
