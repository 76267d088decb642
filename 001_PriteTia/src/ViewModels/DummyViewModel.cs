/*
 * A view model with no members beyond what MvxViewModel provides.
 */
using MvvmCross.ViewModels;

namespace PriteTia.ViewModels
{
    public class DummyViewModel
        : MvxViewModel
    {
    }
}
