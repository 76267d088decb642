/*
 * Presents one bin collection as an HTML detail page. Prepare hands the navigation parameter to
 * the BinCollection setter, which sets Title and then builds a BinDetailsInfo from fixed copy
 * text. Yellow bins get the recycle list and the yellow URL; every other type gets the general
 * list and the red URL. BinDetailsInfoText turns that info into HTML for a web view,
 * OnWebViewNavigation passes tapped links to the URL service, and HtmlSourceConfig supplies shared
 * page styling.
 */
using MvvmCross.Logging;
using MvvmCross.Navigation;
using PriteTia.Helpers;
using PriteTia.Interfaces;
using PriteTia.Models;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace PriteTia.ViewModels
{
    public class BinDetailViewModel : BaseViewModel<BinCollection, object>
    {
        private readonly IUrlService _urlService;

        private string _title;
        private BinCollection _binCollection;
        private BinDetailsInfo _binDetailsInfo;

        /// <summary>
        /// Fifteen entries, shown for every bin type other than yellow.
        /// </summary>
        private readonly List<string> _generalItems = new List<string>
        {
            Copy.BinItem2,
            Copy.BinItem3,
            Copy.BinItem4,
            Copy.BinItem5,
            Copy.BinItem6,
            Copy.BinItem7,
            Copy.BinItem8,
            Copy.BinItem9,
            Copy.BinItem10,
            Copy.BinItem11,
            Copy.BinItem12,
            Copy.BinItem13,
            Copy.BinItem14,
            Copy.BinItem15,
            Copy.BinItem20
        };

        /// <summary>
        /// Four entries, shown only for yellow bins.
        /// </summary>
        private readonly List<string> _recycleItems = new List<string>
        {
            Copy.BinItem16,
            Copy.BinItem17,
            Copy.BinItem18,
            Copy.BinItem19,
        };

        public BinDetailViewModel(
            IUrlService urlService,
            IStatusBarService statusBarService, 
            INetworkService networkService, 
            IMvxNavigationService navigationService, 
            IMvxLog mvxLog)
            : base(statusBarService, networkService, navigationService, mvxLog)
        {
            _urlService = urlService;
        }

        public string Title
        {
            get { return _title; }
            set
            {
                Set(ref _title, value);
            }
        }

        public BinCollection BinCollection
        {
            get { return _binCollection; }
            set 
            {
                Set(ref _binCollection, value);

                // A null value throws here at value.BinTypeId; the title and details are rebuilt
                // even when Set found the value unchanged.
                Title = value.BinTypeId == (int)BinType.Yellow 
                    ? Copy.BinYellow 
                    : Copy.BinGreen;

                // Must come after Title is set, because PopulateBinDetailsInfo lowercases Title
                // into the items heading.
                BinDetailsInfo = PopulateBinDetailsInfo(value);
            }
        }

        public BinDetailsInfo BinDetailsInfo
        {
            get { return _binDetailsInfo; }
            set { Set(ref _binDetailsInfo, value); }
        }

        /// <summary>
        /// Rebuilt on every read from the current BinDetailsInfo, and empty when none is set. For a
        /// green bin it yields the prefix paragraph, the items heading with a &lt;ul&gt; of one
        /// &lt;li&gt; per item, and a paragraph with the full-list link. The placement heading
        /// follows with three paragraphs, then the timing heading with two.
        /// </summary>
        public string BinDetailsInfoText
        {
            get
            {
                var updatedBinDetailsInfoText = string.Empty;
                if (BinDetailsInfo != null)
                {
                    var info = BinDetailsInfo;
                    var binItemsList = string.Empty;
                    foreach (var item in info.BinItems)
                    {
                        binItemsList += $"<li>{item}</li>";
                    }

                    var section1 = $"<h3>{info.BinItemsTitle}</h3><ul>{binItemsList}</ul>";

                    if (!string.IsNullOrWhiteSpace(info.AdditionalBinInfo))
                    {
                        // Prefixing puts the extra paragraph above the items heading; yellow bins
                        // have an empty AdditionalBinInfo, so they get none.
                        section1 = $"<p>{info.AdditionalBinInfo}</p>{section1}";
                    }

                    var fullLink = $"{info.BinFullLinkTitle1} <a href='{info.BinFullLinkUrl}'><b>{info.BinFullLinkTitle2}</b></a>";
                    section1 += $"<p>{fullLink}</p>";

                    var placementList = string.Empty;
                    foreach (var item in info.PlacementContent)
                    {
                        placementList += $"<p>{item}</p>";
                    }

                    var section2 = $"<h3>{info.PlacementTitle}</h3>{placementList}";

                    var timingList = string.Empty;
                    foreach (var item in info.TimingContent)
                    {
                        timingList += $"<p>{item}</p>";
                    }

                    var section3 = $"<h3>{info.TimingTitle}</h3>{timingList}";

                    updatedBinDetailsInfoText = $"{section1}{section2}{section3}";
                }

                return updatedBinDetailsInfoText;
            }
        }

        /// <summary>
        /// Every field is fixed copy except the three choices keyed on the bin type; any id other
        /// than Yellow takes the green prefix, the general items and the red-bin URL.
        /// </summary>
        private BinDetailsInfo PopulateBinDetailsInfo(BinCollection binCollection)
        {
            return new BinDetailsInfo
            {
                AdditionalBinInfo = binCollection.BinTypeId == (int)BinType.Yellow ? string.Empty : Copy.BinGreenPrefix,
                BinItemsTitle = $"{Copy.BinWhatGoes} {Title.ToLower()}",
                BinItems = binCollection.BinTypeId == (int)BinType.Yellow
                        ? _recycleItems
                        : _generalItems,
                BinFullLinkTitle1 = Copy.SeeFullList,
                BinFullLinkTitle2 = Copy.WhatGoesInBin,
                BinFullLinkUrl = binCollection.BinTypeId == (int)BinType.Yellow
                        ? Copy.YellowBinUrl
                        : Copy.RedBinUrl,
                PlacementTitle = Copy.Placement,
                PlacementContent = new List<string>
                {
                    Copy.PlacementText1,
                    Copy.PlacementText2,
                    Copy.PlacementText3
                },
                TimingTitle = Copy.Timing,
                TimingContent = new List<string>
                {
                    Copy.TimingText1,
                    Copy.TimingText2
                }
            };
        }

        public override void Prepare(BinCollection binCollection)
        {
            base.Prepare(binCollection);
            // Assigning through the property rather than the field triggers the rebuild of the
            // title and details.
            BinCollection = binCollection;
        }

        public Func<string, bool> OnWebViewNavigation
        {
            // Each read returns a new delegate that passes the requested URL to
            // IUrlService.HandleUrlOpen and returns its result.
            get => (url) => _urlService.HandleUrlOpen(url);
        }

        /// <summary>
        /// Static, so the background colour resource is read once when the type is first used, and
        /// the configuration is shared by all instances.
        /// </summary>
        public static HtmlSourceConfiguration HtmlSourceConfig
            = new HtmlSourceConfiguration
            {
                BodyBackgroundColour = (Color)(OnPlatform<Color>)ResourceHelper.GetResourceValue("DefaultBackgroundColor"),
                BodyPadding = "16px"
            };

    }
}
