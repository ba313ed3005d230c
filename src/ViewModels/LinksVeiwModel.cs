/*
 * Link is a lookup row with two name fields. LinksVeiwModel hands out the Main.links list itself
 * and picks which name field is visible from Main.currentLanguage, which it compares
 * case-insensitively through ToUpper.
 */
using System;
using System.Collections.Generic;
using Runner.Dispatch.Lannevel.Pages;
using Xamarin.Forms;
using Newtonsoft.Json;
using Plugin.Geolocator;
using Runner.Dispatch.Lannevel.Shared;

namespace Runner.Dispatch.Lannevel.ViewModels
{
    public class Link
    {
        public int LinkID { get; set; }
        public string fName { get; set; }
        public string fNameA { get; set; }
        public string LinkData { get; set; }
        public string Notes { get; set; }
    }
    public class LinksVeiwModel : BaseViewModel
    {
        public List<Link> Links { get { return Runner.Dispatch.Lannevel.Shared.Main.links; } }

        public bool VisiblefName
        {
            get
            {
                // Example: "en" or "EN" gives true here and false for VisiblefNameA. Any other
                // language makes both false, and a null currentLanguage throws.
                return Runner.Dispatch.Lannevel.Shared.Main.currentLanguage.ToUpper() == "en".ToUpper();
            }
        }
        public bool VisiblefNameA
        {
            get
            {
                return Runner.Dispatch.Lannevel.Shared.Main.currentLanguage.ToUpper() == "ar".ToUpper();
            }
        }
    }
}
