/*
 * Shows the terms and conditions as fixed text each time the page appears. OnAppearing sets the
 * title from the shared string resources, then builds a scroll view around a padded, light-gray
 * stack holding two labels: a short effective-date line and the full body text. That scroll view
 * becomes the page content. The wording lives in string literals in this file, so changing the
 * terms means editing these labels. Because the layout is rebuilt on every appearance, the
 * previous content is replaced each time.
 */
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    /// <summary>
    /// The constructor here adds nothing; the title and the whole visual tree are built in
    /// OnAppearing below.
    /// </summary>
    public class TermsAndConditionsPage : ContentPageBase
    {
        public TermsAndConditionsPage()
        {
        }

        /// <summary>
        /// Xamarin.Forms calls this each time the page is about to become visible, so the title and
        /// layout are recreated on every visit instead of once per page instance.
        /// </summary>
        protected override void OnAppearing()
        {
            // Runs the base class's appearing logic first, before this page sets its own title and
            // content.
            base.OnAppearing();

            // Uses the same SkuCasing call on its resource string as the privacy policy page, so
            // both legal page titles go through the same transformation.
            Title = StringResources.TermsAndConditionsTitle.SkuCasing();

            // The scroll view is needed because the body label is far taller than a screen;
            // without it the text past the visible area could not be reached. The inner
            // StackLayout fills both directions, with 15 units of padding on every side and the
            // light-gray palette color behind it. The body is one label, and its sections and
            // paragraphs are separated only by the newline pairs inside the string. Reordering or
            // adding sections therefore means editing that single literal rather than adding
            // labels.
            ScrollView sv = new ScrollView
            {
                Content = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    BackgroundColor = ColorPalette.LightGray,
                    Padding = new Thickness(15, 15, 15, 15), 
                    Children =
                    {
                        new Label
                        {
                            // The effective-date line is a separate label from the body, so when
                            // the terms text changes, this line has to be updated by hand as well.
                            Text =
                                "Terms and Conditions Effective Date: November 30, 2015"
                        },
                        new Label
                        {
                            Text =
                                "Thank you for your interest in our AlbeTia products and services (“AlbeTia”). AlbeTia is provided by Fictive Vehicles Corp, 100 Sample Road, Springfield, 00000. By using AlbeTia, you are agreeing to these terms. Please read them carefully.\n\nUsing our Services\n\nYou must follow any policies made available to you within AlbeTia. Don’t interfere with AlbeTia or try to access AlbeTia using a method other than the interface and the instructions that we provide. You may use AlbeTia only as permitted by law, including applicable export and re-export control laws and regulations. We may suspend or stop providing access to AlbeTia if you do not comply with our terms or policies or if we are investigating suspected misconduct.\n\nUsing AlbeTia does not give you ownership of any intellectual property rights in AlbeTia or the content you access. You may not use third-party content from AlbeTia unless you obtain permission from its owner or are otherwise permitted by law. These terms do not grant you the right to use any branding or logos used in AlbeTia. Don’t remove, obscure, or alter any legal notices displayed in or along with AlbeTia.\n\nIn connection with your use of the AlbeTia, we may send you service announcements, administrative messages, and other information. You may opt out of some of those communications.\n\nYou agree not to use AlbeTia in a way that distracts you and prevents you from obeying traffic, trail or safety laws. \n\nAs a AlbeTia user, you understand and accept that AlbeTia may not always provide accurate, complete, or current trail conditions, weather, or facilities data.  AlbeTia users are encouraged to consult with multiple sources when planning rides, including hardcopy maps, trail markers, local notices, and GPS data.\n\nAlbeTia Account\n\nYou will need a AlbeTia Account in order to use the full set of features available on AlbeTia.\n\nTo protect your AlbeTia Account, keep your password confidential. You are responsible for the activity that happens on or through your AlbeTia Account.\n\nPrivacy and Copyright Protection\n\nThe AlbeTia Privacy Policy explains how we utilize your personal data and protect your privacy when you use AlbeTia.   By using AlbeTia, you agree that AlbeTia can use such data in accordance with our Privacy Policy.\n\nYour Content in AlbeTia\n\nAlbeTia may allow you to upload, submit, store, send or receive content. When you upload, submit, store, send or receive content to or through AlbeTia, you give Fictive Vehicles Corp a worldwide license to use, host, store, reproduce, modify, create derivative works (such as those resulting from translations, adaptations or other changes we make so that your content works better with AlbeTia), communicate, publish, publicly perform, publicly display and distribute such content. The rights you grant in this license are for the limited purpose of operating, promoting, and improving AlbeTia, and to develop new products and services. This license continues even if you stop using AlbeTia.\n\nSoftware in AlbeTia\n\nAlbeTia gives you a personal, worldwide, royalty-free, non-assignable and non-exclusive license to use the software provided to you by Fictive Vehicles as part of AlbeTia. This license is for the sole purpose of enabling you to use and enjoy the benefit of AlbeTia, in the manner permitted by these terms. You may not copy, modify, distribute, sell, or lease any part of AlbeTia  or included software, nor may you reverse engineer or attempt to extract the source code of that software, unless laws prohibit those restrictions or you have our written permission.\n\nLiability for AlbeTia\n\nWHEN PERMITTED BY LAW, FICTIVE VEHICLES CORP WILL NOT BE RESPONSIBLE FOR LOST PROFITS, REVENUES, OR DATA, FINANCIAL LOSSES OR INDIRECT, SPECIAL, CONSEQUENTIAL, EXEMPLARY, OR PUNITIVE DAMAGES.\nTO THE EXTENT PERMITTED BY LAW, THE TOTAL LIABILITY OF FICTIVE VEHICLES CORP, AND ITS SUPPLIERS, FOR ANY CLAIMS UNDER THESE TERMS, INCLUDING FOR ANY IMPLIED WARRANTIES, IS LIMITED TO THE AMOUNT YOU PAID US TO USE ALBETIA.\nIN ALL CASES FICTIVE VEHICLES CORP WILL NOT BE LIABLE FOR ANY LOSS OR DAMAGE THAT IS NOT REASONABLY FORESEEABLE.\n\nBusiness uses of AlbeTia\n\nIf you are using AlbeTia on behalf of a business, that business accepts these terms. It will hold harmless and indemnify Fictive Vehicles Corp and its affiliates, officers, agents, and employees from any claim, suit or action arising from or related to the use of AlbeTia or violation of these terms, including any liability or expense arising from claims, losses, damages, suits, judgments, litigation costs and attorneys’ fees.\n\nAbout these Terms\n\nWe may modify these terms or any additional terms that apply to AlbeTia to, for example, reflect changes to the law or changes to AlbeTia. If you do not agree to the modified terms for a AlbeTia, you should discontinue your use of AlbeTia.\n\nIf there is a conflict between these terms and the additional terms, the additional terms will control for that conflict.\n\nThese terms control the relationship between AlbeTia and you. They do not createany third party beneficiary rights.\n\nIf you do not comply with these terms, and we don’t take action right away, this doesn’t mean that we are giving up any rights that we may have (such as taking action in the future).\n\nIf it turns out that a particular term is not enforceable, this will not affect any other terms.\n\nThe laws of Minnesota, U.S.A., excluding Minnesota’s conflict of laws rules, will apply to any disputes arising out of or relating to these terms or AlbeTia. All claims arising out of or relating to these terms or AlbeTia will be litigated exclusively in the federal or state courts of Hennepin County, USA, and you and Fictive Vehicles consent to personal jurisdiction in those courts."
                        }
                    }
                }
            };

            // Assigning the scroll view to Content replaces whatever the page showed before, so
            // repeated appearances show one freshly built copy rather than stacking layouts on top
            // of each other.
            Content = sv;
        }
    }
}
