/*
 * Fills the application resources with per-platform icon strings, sizes, colors and shared control
 * styles.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace Architect.MobileApp
{
    public partial class App : Application
    {
        /// <summary>
        /// NavigationPrimary and TitleColor must be added before the styles that read and cast
        /// them.
        /// </summary>
        private void InitializeComponent()
        {
            App.Current.Resources["IconsFontFamily"] = new OnPlatform<string>
            {
                Platforms =
                {
                    new On { Platform = new List<string> { "iOS" }, Value = "Material Icons" },
                    new On { Platform = new List<string> { "Android" }, Value = "materialicons.ttf#Material Icons" },
                    new On { Platform = new List<string> { "UWP" }, Value = "Assets/materialicons.ttf#Material Icons" }
                }
            };

            #region Icons
            Current.Resources.Add("DateRangeIcon", new OnPlatform<string>
            {
                Platforms =
                {
                    new On { Platform = new List<string> { "iOS" }, Value = "\ue916" },
                    new On { Platform = new List<string> { "Android" }, Value = "\ue916" },
                    new On { Platform = new List<string> { "UWP" }, Value = "\ue916" }
                }
            });
            Current.Resources.Add("DeleteIcon", new OnPlatform<string>
            {
                Platforms =
                {
                    new On { Platform = new List<string> { "iOS" }, Value = "\ue872" },
                    new On { Platform = new List<string> { "Android" }, Value = "\ue872" },
                    new On { Platform = new List<string> { "UWP" }, Value = "\ue872" }
                }
            });
            Current.Resources.Add("DescriptionIcon", new OnPlatform<string>
            {
                Platforms =
                {
                    new On { Platform = new List<string> { "iOS" }, Value = "\ue873" },
                    new On { Platform = new List<string> { "Android" }, Value = "\ue873" },
                    new On { Platform = new List<string> { "UWP" }, Value = "\ue873" }
                }
            });
            Current.Resources.Add("NewFolderIcon", new OnPlatform<string>
            {
                Platforms =
                {
                    new On { Platform = new List<string> { "iOS" }, Value = "\ue2cc" },
                    new On { Platform = new List<string> { "Android" }, Value = "\ue2cc" },
                    new On { Platform = new List<string> { "UWP" }, Value = "\ue2cc" }
                }
            });
            Current.Resources.Add("FolderSpecialIcon", new OnPlatform<string>
            {
                Platforms =
                {
                    new On { Platform = new List<string> { "iOS" }, Value = "\ue617" },
                    new On { Platform = new List<string> { "Android" }, Value = "\ue617" },
                    new On { Platform = new List<string> { "UWP" }, Value = "\ue617" }
                }
            });
            Current.Resources.Add("GetAppIcon", new OnPlatform<string>
            {
                Platforms =
                {
                    new On { Platform = new List<string> { "iOS" }, Value = "\ue884" },
                    new On { Platform = new List<string> { "Android" }, Value = "\ue884" },
                    new On { Platform = new List<string> { "UWP" }, Value = "\ue884" }
                }
            });
            Current.Resources.Add("HomeIcon", new OnPlatform<string>
            {
                Platforms =
                {
                    new On { Platform = new List<string> { "iOS" }, Value = "\ue88a" },
                    new On { Platform = new List<string> { "Android" }, Value = "\ue88a" },
                    new On { Platform = new List<string> { "UWP" }, Value = "\ue88a" }
                }
            });
            Current.Resources.Add("KeyboardArrowDownIcon", new OnPlatform<string>
            {
                Platforms =
                {
                    new On { Platform = new List<string> { "iOS" }, Value = "\ue313" },
                    new On { Platform = new List<string> { "Android" }, Value = "\ue313" },
                    new On { Platform = new List<string> { "UWP" }, Value = "\ue313" }
                }
            });
            Current.Resources.Add("KeyboardArrowRightIcon", new OnPlatform<string>
            {
                Platforms =
                {
                    new On { Platform = new List<string> { "iOS" }, Value = "\ue315" },
                    new On { Platform = new List<string> { "Android" }, Value = "\ue315" },
                    new On { Platform = new List<string> { "UWP" }, Value = "\ue315" }
                }
            });
            Current.Resources.Add("ListIcon", new OnPlatform<string>
            {
                Platforms =
                {
                    new On { Platform = new List<string> { "iOS" }, Value = "\ue896" },
                    new On { Platform = new List<string> { "Android" }, Value = "\ue896" },
                    new On { Platform = new List<string> { "UWP" }, Value = "\ue896" }
                }
            });
            Current.Resources.Add("MoreVertIcon", new OnPlatform<string>
            {
                Platforms =
                {
                    new On { Platform = new List<string> { "iOS" }, Value = "\ue5d4" },
                    new On { Platform = new List<string> { "Android" }, Value = "\ue5d4" },
                    new On { Platform = new List<string> { "UWP" }, Value = "\ue5d4" }
                }
            });
            Current.Resources.Add("NotificationsIcon", new OnPlatform<string>
            {
                Platforms =
                {
                    new On { Platform = new List<string> { "iOS" }, Value = "\ue7f4" },
                    new On { Platform = new List<string> { "Android" }, Value = "\ue7f4" },
                    new On { Platform = new List<string> { "UWP" }, Value = "\ue7f4" }
                }
            });
            Current.Resources.Add("NotificationsNoneIcon", new OnPlatform<string>
            {
                Platforms =
                {
                    new On { Platform = new List<string> { "iOS" }, Value = "\ue7f5" },
                    new On { Platform = new List<string> { "Android" }, Value = "\ue7f5" },
                    new On { Platform = new List<string> { "UWP" }, Value = "\ue7f5" }
                }
            });
            Current.Resources.Add("NotificationsOffIcon", new OnPlatform<string>
            {
                Platforms =
                {
                    new On { Platform = new List<string> { "iOS" }, Value = "\ue7f6" },
                    new On { Platform = new List<string> { "Android" }, Value = "\ue7f6" },
                    new On { Platform = new List<string> { "UWP" }, Value = "\ue7f6" }
                }
            });
            Current.Resources.Add("PageViewIcon", new OnPlatform<string>
            {
                Platforms =
                {
                    new On { Platform = new List<string> { "iOS" }, Value = "\ue8a0" },
                    new On { Platform = new List<string> { "Android" }, Value = "\ue8a0" },
                    new On { Platform = new List<string> { "UWP" }, Value = "\ue8a0" }
                }
            });
            Current.Resources.Add("PlayListAddIcon", new OnPlatform<string>
            {
                Platforms =
                {
                    new On { Platform = new List<string> { "iOS" }, Value = "\ue03b" },
                    new On { Platform = new List<string> { "Android" }, Value = "\ue03b" },
                    new On { Platform = new List<string> { "UWP" }, Value = "\ue03b" }
                }
            });
            Current.Resources.Add("SearchIcon", new OnPlatform<string>
            {
                Platforms =
                {
                    new On { Platform = new List<string> { "iOS" }, Value = "\ue8b6" },
                    new On { Platform = new List<string> { "Android" }, Value = "\ue8b6" },
                    new On { Platform = new List<string> { "UWP" }, Value = "\ue8b6" }
                }
            });
            Current.Resources.Add("SettingsIcon", new OnPlatform<string>
            {
                Platforms =
                {
                    new On { Platform = new List<string> { "iOS" }, Value = "\ue8b8" },
                    new On { Platform = new List<string> { "Android" }, Value = "\ue8b8" },
                    new On { Platform = new List<string> { "UWP" }, Value = "\ue8b8" }
                }
            });
            Current.Resources.Add("ShareIcon", new OnPlatform<string>
            {
                Platforms =
                {
                    new On { Platform = new List<string> { "iOS" }, Value = "\ue80d" },
                    new On { Platform = new List<string> { "Android" }, Value = "\ue80d" },
                    new On { Platform = new List<string> { "UWP" }, Value = "\ue80d" }
                }
            });
            Current.Resources.Add("StarIcon", new OnPlatform<string>
            {
                Platforms =
                {
                    new On { Platform = new List<string> { "iOS" }, Value = "\ue838" },
                    new On { Platform = new List<string> { "Android" }, Value = "\ue838" },
                    new On { Platform = new List<string> { "UWP" }, Value = "\ue838" }
                }
            });
            Current.Resources.Add("StarBorderedIcon", new OnPlatform<string>
            {
                Platforms =
                {
                    new On { Platform = new List<string> { "iOS" }, Value = "\ue83a" },
                    new On { Platform = new List<string> { "Android" }, Value = "\ue83a" },
                    new On { Platform = new List<string> { "UWP" }, Value = "\ue83a" }
                }
            });
            Current.Resources.Add("CloseIcon", new OnPlatform<string>
            {
                Platforms =
                {
                    new On { Platform = new List<string> { "iOS" }, Value = "\ue5cd" },
                    new On { Platform = new List<string> { "Android" }, Value = "\ue5cd" },
                    new On { Platform = new List<string> { "UWP" }, Value = "\ue5cd" }
                }
            });
            Current.Resources.Add("RefreshIcon", new OnPlatform<string>
            {
                Platforms =
                {
                    new On { Platform = new List<string> { "iOS" }, Value = "\ue86a" },
                    new On { Platform = new List<string> { "Android" }, Value = "\ue86a" },
                    new On { Platform = new List<string> { "UWP" }, Value = "\ue86a" }
                }
            });
            Current.Resources.Add("CloseIconColor", new OnPlatform<Color>
            {
                Platforms =
                {
                    new On { Platform = new List<string> { "Android", "iOS" }, Value = Color.DarkGray },
                    new On { Platform = new List<string> { "UWP" }, Value = Color.DarkGray }
                }
            });
            Current.Resources.Add("CloseIconSize", new OnPlatform<double>
            {
                Platforms =
                {
                    new On { Platform = new List<string> { "Android", "iOS" }, Value = 64d },
                    new On { Platform = new List<string> { "UWP" }, Value = 128d }
                }
            });
            Current.Resources.Add("MainIconSize", new OnPlatform<double>
            {
                Platforms =
                {
                    new On { Platform = new List<string> { "Android", "iOS" }, Value = 32d },
                    new On { Platform = new List<string> { "UWP" }, Value = 128d }
                }
            });
            Current.Resources.Add("ToolbarIconColor", new OnPlatform<Color>
            {
                Platforms =
                {
                    new On { Platform = new List<string> { "Android", "iOS" }, Value = "White" },
                    new On { Platform = new List<string> { "UWP" }, Value = "White" }
                }
            });
            #endregion Icons


            #region Color constants
            Current.Resources.Add("NavigationPrimary", Color.FromRgb(29, 78, 139));

            Style navigationStyle = new Style(typeof(NavigationPage))
            {
                Setters =
                {
                    new Setter {Property = NavigationPage.BarTextColorProperty, Value = Color.White},
                    new Setter {Property = NavigationPage.BarBackgroundColorProperty, Value = (Color)Current.Resources["NavigationPrimary"]}
                }
            };
            Current.Resources.Add(navigationStyle);

            Style baseStyle = new Style(typeof(Element))
            {
                Setters =
                {
                    new Setter {Property = Shell.BackgroundColorProperty, Value =(Color) Current.Resources["NavigationPrimary"]},
                    new Setter {Property = Shell.ForegroundColorProperty, Value = Color.White},
                    new Setter {Property = Shell.TitleColorProperty, Value = Color.White},
                    new Setter {Property = Shell.TabBarBackgroundColorProperty, Value = (Color)Current.Resources["NavigationPrimary"]},
                    new Setter {Property = Shell.TabBarForegroundColorProperty, Value = Color.White},
                    new Setter {Property = Shell.TabBarUnselectedColorProperty, Value = Color.DarkGray},
                    new Setter {Property = Shell.TabBarTitleColorProperty, Value = Color.White},
                }
            };

            Current.Resources.Add("BaseStyle", baseStyle);

            Current.Resources.Add(new Style(typeof(TabBar)) { BasedOn = baseStyle });

            Current.Resources.Add("DefaultBackPageColor", Color.White);
            Current.Resources.Add("DefaultTextPageColor", Color.Black);
            Current.Resources.Add("DefaultEntryColor", Color.FromRgb(245, 245, 245));

            Current.Resources.Add("DarkBackPageColor", Color.White);
            Current.Resources.Add("DarkTextPageColor", Color.Black);
            Current.Resources.Add("DarkEntryColor", Color.FromRgb(245, 245, 245));

            Current.Resources.Add("TitleColor", Color.FromRgb(245, 245, 245));

            Style titleLayoutStyle = new Style(typeof(StackLayout))
            {
                Setters =
                {
                    new Setter { Property = StackLayout.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand },
                    new Setter { Property = StackLayout.OrientationProperty, Value = StackOrientation.Horizontal}
                }
            };
            Current.Resources.Add("TitleStack", titleLayoutStyle);

            Style titleStyle = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center },
                    new Setter { Property = Label.TextColorProperty, Value = (Color)Current.Resources["TitleColor"] },
                    new Setter { Property = Label.FontFamilyProperty, Value = "San Francisco" },
                    new Setter { Property = Label.FontSizeProperty, Value = 15 },
                    new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold}
                }
            };
            Current.Resources.Add("TitleLabel", titleStyle);

            Style subTitleStyle = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Start },
                    new Setter { Property = Label.TextColorProperty, Value = (Color)Current.Resources["TitleColor"] },
                    new Setter { Property = Label.FontFamilyProperty, Value = "San Francisco" },
                    new Setter { Property = Label.FontSizeProperty, Value = 11 },
                    new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold }
                }
            };
            Current.Resources.Add("SubTitleLabel", subTitleStyle);

            Style toolBarIconStyle = new Style(typeof(Image))
            {
                Setters =
                {
                    new Setter { Property = Image.HorizontalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = Image.VerticalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = Image.WidthRequestProperty, Value = 32 },
                    new Setter { Property = Image.HeightRequestProperty, Value = 32 },
                }
            };
            Current.Resources.Add("ToolBarIcon", toolBarIconStyle);

            var btnStyle = new Style(typeof(Button))
            {
                Setters =
                {
                    new Setter { Property = Button.BackgroundColorProperty, Value = (Color)Current.Resources["NavigationPrimary"] },
                    new Setter { Property = Button.FontSizeProperty, Value = 12 },
                    new Setter { Property = Button.PaddingProperty, Value = new Thickness(2) },
                    new Setter { Property = Button.TextColorProperty, Value = Color.White },
                    new Setter { Property = Button.HeightRequestProperty, Value = 30 }
                }
            };
            Current.Resources.Add("BtnStyle", btnStyle);

            var searchPageBtnStyle = new Style(typeof(Button))
            {
                Setters =
                {
                    new Setter { Property = Button.BackgroundColorProperty, Value = (Color)Current.Resources["NavigationPrimary"] },
                    new Setter { Property = Button.FontSizeProperty, Value = 16 },
                    new Setter { Property = Button.PaddingProperty, Value = new Thickness(2) },
                    new Setter { Property = Button.TextColorProperty, Value = Color.White },
                    new Setter { Property = Button.HeightRequestProperty, Value = 30 }
                }
            };
            Current.Resources.Add("SeacrhPageBtnStyle", searchPageBtnStyle);

            var disabledBtnStyle = new Style(typeof(Button))
            {
                Setters =
                {
                    new Setter { Property = Button.BackgroundColorProperty, Value = Color.FromHex("#698AAD") },
                    new Setter { Property = Button.FontSizeProperty, Value = 12 },
                    new Setter { Property = Button.PaddingProperty, Value = new Thickness(2) },
                    new Setter { Property = Button.TextColorProperty, Value = Color.DarkGray },
                    new Setter { Property = Button.HeightRequestProperty, Value = 30 }
                }
            };
            Current.Resources.Add("DisabledBtnStyle", disabledBtnStyle);

            var styleBtnWhite = new Style(typeof(Button))
            {
                Setters =
                {
                    new Setter { Property = Button.BackgroundColorProperty, Value = Color.White },
                    new Setter { Property = Button.FontSizeProperty, Value = 12 },
                    new Setter { Property = Button.PaddingProperty, Value = new Thickness(2) },
                    new Setter { Property = Button.BorderWidthProperty, Value = 1 },
                    new Setter { Property = Button.TextColorProperty, Value = (Color)Current.Resources["NavigationPrimary"] },
                    new Setter { Property = Button.BorderColorProperty, Value = (Color)Current.Resources["NavigationPrimary"] },
                    new Setter { Property = Button.HeightRequestProperty, Value = 30 }
                }
            };
            Current.Resources.Add("BtnStyleWhite", styleBtnWhite);

            var searchEntryStyle = new Style(typeof(Entry))
            {
                Setters =
                {
                    new Setter { Property = Entry.TextColorProperty, Value = Color.Black },
                    new Setter { Property = Entry.FontAttributesProperty, Value = FontAttributes.Bold},
                    new Setter { Property = Entry.FontSizeProperty, Value = 16 },
                    new Setter { Property = Entry.PlaceholderColorProperty, Value = Color.Gray },
                }
            };
            Current.Resources.Add("CustomEntryStyle", searchEntryStyle);

            var line = new Style(typeof(BoxView))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 1 },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Gray },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand },
                }
            };
            Current.Resources.Add("BoxViewLine", line);


            var searchDate = new Style(typeof(DatePicker))
            {
                Setters =
                {
                    new Setter { Property = DatePicker.TextColorProperty, Value = Color.Black },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.White },
                    new Setter
                    {
                        Property = VisualElement.WidthRequestProperty,
                        Value = new OnPlatform<double>
                        {
                            Platforms =
                            {
                                new On { Platform = new List<string> { "iOS", "Android" }, Value = 120d },
                                new On { Platform = new List<string> { "UWP" }, Value = 300d }
                            }
                        }
                    },
                }
            };
            Current.Resources.Add("SearchDatePicker", searchDate);
            #endregion
        }

    }
}
