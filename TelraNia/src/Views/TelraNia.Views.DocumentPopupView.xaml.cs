/*
 * Builds a popup holding a full-size file previewer and a small tappable close icon at top right,
 * scaling in and out from the centre. If a resource loader or markup file provider can supply the
 * layout, runtime loading replaces direct construction.
 */
#pragma warning disable 1591

namespace TelraNia.Views {
    
    
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("Views/DocumentPopupView.xaml")]
    public class DocumentPopupView : global::Rg.Plugins.Popup.Pages.PopupPage {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::TelraNia.Controls.FilePreviewer FilePreviewer;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent() {
            if (global::Xamarin.Forms.Internals.ResourceLoader.IsEnabled && global::Xamarin.Forms.Internals.ResourceLoader.CanProvideContentFor(new global::Xamarin.Forms.Internals.ResourceLoader.ResourceLoadingQuery {
                AssemblyName = global::System.Reflection.IntrospectionExtensions.GetTypeInfo(typeof(DocumentPopupView)).Assembly.GetName(),
                ResourcePath = "Views/DocumentPopupView.xaml",
                Instance = this
            })) {
                this.__InitComponentRuntime();
                return;
            }
            if (global::Xamarin.Forms.Xaml.Internals.XamlLoader.XamlFileProvider != null && global::Xamarin.Forms.Xaml.Internals.XamlLoader.XamlFileProvider(this.GetType()) != null) {
                this.__InitComponentRuntime();
                return;
            }
            global::Rg.Plugins.Popup.Animations.ScaleAnimation __fieldInit_0;
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__fieldInit_0 = new global::Rg.Plugins.Popup.Animations.ScaleAnimation(), new global::System.Uri("Views/DocumentPopupView.xaml;assembly=" + "TelraNia", global::System.UriKind.Relative), 10, 10);
            global::Xamarin.Forms.TapGestureRecognizer __fieldInit_2;
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__fieldInit_2 = new global::Xamarin.Forms.TapGestureRecognizer(), new global::System.Uri("Views/DocumentPopupView.xaml;assembly=" + "TelraNia", global::System.UriKind.Relative), 28, 14);
            global::FFImageLoading.Svg.Forms.SvgCachedImage __fieldInit_3;
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__fieldInit_3 = new global::FFImageLoading.Svg.Forms.SvgCachedImage(), new global::System.Uri("Views/DocumentPopupView.xaml;assembly=" + "TelraNia", global::System.UriKind.Relative), 30, 10);
            global::Xamarin.Forms.ContentView __fieldInit_4;
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__fieldInit_4 = new global::Xamarin.Forms.ContentView(), new global::System.Uri("Views/DocumentPopupView.xaml;assembly=" + "TelraNia", global::System.UriKind.Relative), 22, 10);
            global::Xamarin.Forms.Grid __fieldInit_1;
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__fieldInit_1 = new global::Xamarin.Forms.Grid(), new global::System.Uri("Views/DocumentPopupView.xaml;assembly=" + "TelraNia", global::System.UriKind.Relative), 20, 6);
            global::TelraNia.Controls.FilePreviewer @filepreviewer;
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(@filepreviewer = new global::TelraNia.Controls.FilePreviewer(), new global::System.Uri("Views/DocumentPopupView.xaml;assembly=" + "TelraNia", global::System.UriKind.Relative), 21, 10);
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(this, new global::System.Uri("Views/DocumentPopupView.xaml;assembly=" + "TelraNia", global::System.UriKind.Relative), 3, 2);
            global::Xamarin.Forms.Internals.INameScope __nameScope = ((global::Xamarin.Forms.Internals.INameScope)(global::Xamarin.Forms.Internals.NameScope.GetNameScope(this)));
            if ((__nameScope == null)) {
                __nameScope = new global::Xamarin.Forms.Internals.NameScope();
            }
            global::Xamarin.Forms.Internals.NameScope.SetNameScope(this, __nameScope);
            __nameScope.RegisterName("FilePreviewer", @filepreviewer);
            if ((@filepreviewer.StyleId == null)) {
                @filepreviewer.StyleId = "FilePreviewer";
            }
            this.FilePreviewer = @filepreviewer;
            __fieldInit_0.DurationIn = ((uint)(object)(new global::Rg.Plugins.Popup.Converters.TypeConverters.UintTypeConverter().ConvertFromInvariantString("300")));
            __fieldInit_0.DurationOut = ((uint)(object)(new global::Rg.Plugins.Popup.Converters.TypeConverters.UintTypeConverter().ConvertFromInvariantString("300")));
            __fieldInit_0.EasingIn = ((global::Xamarin.Forms.Easing)(object)(new global::Rg.Plugins.Popup.Converters.TypeConverters.EasingTypeConverter().ConvertFromInvariantString("SinOut")));
            __fieldInit_0.EasingOut = ((global::Xamarin.Forms.Easing)(object)(new global::Rg.Plugins.Popup.Converters.TypeConverters.EasingTypeConverter().ConvertFromInvariantString("SinIn")));
            __fieldInit_0.HasBackgroundAnimation = true;
            __fieldInit_0.PositionIn = global::Rg.Plugins.Popup.Enums.MoveAnimationOptions.Center;
            __fieldInit_0.PositionOut = global::Rg.Plugins.Popup.Enums.MoveAnimationOptions.Center;
            __fieldInit_0.ScaleIn = 0.5;
            __fieldInit_0.ScaleOut = 0.5;
            this.SetValue(global::Rg.Plugins.Popup.Pages.PopupPage.AnimationProperty, __fieldInit_0);
            @filepreviewer.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.FillAndExpand);
            @filepreviewer.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.FillAndExpand);
            __fieldInit_1.Children.Add(@filepreviewer);
            __fieldInit_4.SetValue(global::Xamarin.Forms.Layout.PaddingProperty, new global::Xamarin.Forms.Thickness(10));
            __fieldInit_4.SetValue(global::Xamarin.Forms.VisualElement.HeightRequestProperty, ((double)(30)));
            __fieldInit_4.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.End);
            __fieldInit_4.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Start);
            __fieldInit_4.SetValue(global::Xamarin.Forms.VisualElement.WidthRequestProperty, ((double)(30)));
            __fieldInit_2.Tapped += new global::System.EventHandler(this.OnCloseButtonTapped);
            __fieldInit_4.GestureRecognizers.Add(__fieldInit_2);
            __fieldInit_3.SetValue(global::Xamarin.Forms.VisualElement.HeightRequestProperty, ((double)(30)));
            __fieldInit_3.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.End);
            __fieldInit_3.SetValue(global::Xamarin.Forms.VisualElement.RotationProperty, ((double)(45)));
            __fieldInit_3.SetValue(global::FFImageLoading.Forms.CachedImage.SourceProperty, new global::FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://TelraNia.Svg.ic_add.svg"));
            __fieldInit_3.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Center);
            __fieldInit_3.SetValue(global::Xamarin.Forms.VisualElement.WidthRequestProperty, ((double)(30)));
            __fieldInit_4.SetValue(global::Xamarin.Forms.ContentView.ContentProperty, __fieldInit_3);
            __fieldInit_1.Children.Add(__fieldInit_4);
            this.SetValue(global::Xamarin.Forms.ContentPage.ContentProperty, __fieldInit_1);
        }
        
        /// <summary>
        /// Both early-return branches of InitializeComponent use this, so they skip the direct
        /// tree-building.
        /// </summary>
        private void __InitComponentRuntime() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(DocumentPopupView));
            // Runtime loading skips the field assignment in InitializeComponent, so the previewer
            // is found by name instead; it stays null if the markup lacks that name.
            this.FilePreviewer = ((global::TelraNia.Controls.FilePreviewer)(this.FindByName("FilePreviewer")));
        }
    }
}
#pragma warning restore 1591
