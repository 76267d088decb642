/*
 * Renders Xamarin.Forms views to image bytes. It handles either one view or a batch of unselected
 * and selected view pairs, and returns each result under its ThingsToDoIconCache.Key.
 */
using System.Collections.Generic;
using PriteTia.Models;
using Xamarin.Forms;

namespace PriteTia.Interfaces
{
    public interface IImageConverterService
    {
        byte[] ConvertViewToImageBytes(View view);

        List<(ThingsToDoIconCache.Key cacheKey, byte[] unselectedImageBytes, byte[] selectedImageBytes)>
            ConvertViewsToImageBytes(
                List<(ThingsToDoIconCache.Key cacheKey, View unselectedView, View selectedView)> views);
    }
}
