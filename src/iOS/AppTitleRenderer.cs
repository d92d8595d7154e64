/*
 * On iOS, shifts the navigation bar 30 points right when a title view is attached, and re-applies
 * the native view as the title when TitleStack changes.
 */
using CoreGraphics;
using System;
using System.ComponentModel;
using UIKit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.iOS;


namespace Architect.MobileApp.iOS
{
  public class AppTitleRenderer : TitleRenderer
  {
    protected override void OnElementChanged(ElementChangedEventArgs<TitleView> e)
    {
      if (e.NewElement == null)
        return;
      // The translation moves the whole navigation bar, not just the title.
      this.ViewController.NavigationController.NavigationBar.Transform = CGAffineTransform.MakeTranslation(30f, 0.0f);
    }

    protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (!e.PropertyName.Equals("TitleStack"))
        return;
      this.ViewController.NavigationItem.TitleView = this.View;
    }
  }
}
