namespace Architect.MobileApp.Views {
    using Xamarin.Forms;

    public partial class HomePage : ContentPage {
        private sealed partial class SubscriptionTemplate {
            private readonly HomePage root;

            internal SubscriptionTemplate(HomePage root) {
                this.root = root;
            }

            internal object LoadDataTemplate() {
                // The grid has one auto-height row and three columns: the name takes the remaining
                // width, then a 56-unit badge column, then a 32-unit icon column. The badge's
                // WidthRequest of 56 and the icon size of 32 match these columns.
                var grid = new Grid {
                    RowDefinitions = {
                        new RowDefinition { Height = GridLength.Auto }
                    },
                    ColumnDefinitions = {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = new GridLength(56) },
                        new ColumnDefinition { Width = new GridLength(32) }
                    }
                };

                var nameLabel = new Label {
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");
                nameLabel.SetAppThemeColor(Label.TextColorProperty,
                    (Color)FindResource("DefaultTextPageColor"),
                    (Color)FindResource("DarkTextPageColor"));
                var nameTap = new TapGestureRecognizer();
                nameTap.Tapped += root.SelectTap;
                // Binding "." hands the row's whole bound item to the handler as the command
                // parameter, not just the name.
                nameTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                nameLabel.GestureRecognizers.Add(nameTap);
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 0);
                grid.Children.Add(nameLabel);

                var badgeFrame = new Frame {
                    BackgroundColor = Color.Red,
                    Padding = new Thickness(0d),
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 56d,
                    CornerRadius = 3f,
                    HasShadow = false,
                    HorizontalOptions = LayoutOptions.Center
                };
                // The badge is shown only when the converter maps the count to true, so a row with
                // no new documents gets no red box. The column still keeps its fixed 56 units.
                badgeFrame.SetBinding(VisualElement.IsVisibleProperty, "FreshDocumentsCount",
                    converter: (IValueConverter)FindResource("IntToBoolConverter"));
                Grid.SetRow(badgeFrame, 0);
                Grid.SetColumn(badgeFrame, 1);
                var badgeTap = new TapGestureRecognizer();
                // The badge opens the subscription through the same handler as the name, so both
                // tap targets behave the same.
                badgeTap.Tapped += root.SelectTap;
                badgeTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                badgeFrame.GestureRecognizers.Add(badgeTap);

                var countLabel = new Label {
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    BackgroundColor = Color.Transparent,
                    TextColor = Color.White
                };
                countLabel.SetBinding(Label.TextProperty, "FreshDocumentsCount");
                badgeFrame.Content = countLabel;
                grid.Children.Add(badgeFrame);

                var unsubscribeImage = new Image {
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetRow(unsubscribeImage, 0);
                Grid.SetColumn(unsubscribeImage, 2);
                var icon = new FontImageSource {
                    Glyph = (OnPlatform<string>)FindResource("NotificationsOffIcon"),
                    Color = (Color)FindResource("NavigationPrimary"),
                    Size = 32d
                };
                // A dynamic resource follows later changes to "IconsFontFamily". Without the icon
                // font the glyph string won't render as the icon.
                icon.SetDynamicResource(FontImageSource.FontFamilyProperty, "IconsFontFamily");
                unsubscribeImage.Source = icon;
                var unsubscribeTap = new TapGestureRecognizer();
                unsubscribeTap.Tapped += root.UnsubcsibeTap;
                unsubscribeTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                unsubscribeImage.GestureRecognizers.Add(unsubscribeTap);
                grid.Children.Add(unsubscribeImage);

                return grid;
            }

            /// <summary>
            /// Looks in the page's own resources first, then the application's, so a page-level key
            /// overrides the app-wide one. If neither has the key, the application dictionary's
            /// indexer throws instead of returning null.
            /// </summary>
            private object FindResource(string key) {
                if (root.Resources != null && root.Resources.TryGetValue(key, out var value))
                    return value;
                return Application.Current.Resources[key];
            }
        }
    }
}
