// Stand-in for FreshMvvm's FreshPageModelResolver: resolves a page model from FreshIOC, creates its
// page through the installed IFreshPageModelMapper, wires the page's lifecycle to the page model,
// sets CurrentPage and CoreMethods, calls Init with the data and binds the page to the page model.
using System;
using Xamarin.Forms;

namespace FreshMvvm
{
    public static class FreshPageModelResolver
    {
        public static IFreshPageModelMapper PageModelMapper { get; set; } = new SuffixMapper();

        public static Page ResolvePageModel<T>(object initData = null) where T : FreshBasePageModel
        {
            return ResolvePageModel(initData, ResolvePageModelOnly<T>());
        }

        internal static T ResolvePageModelOnly<T>() where T : FreshBasePageModel
            => (T)((FreshIOCContainer)FreshIOC.Container).Resolve(typeof(T));

        internal static Page ResolvePageModel(object initData, FreshBasePageModel pageModel)
        {
            var pageModelType = pageModel.GetType();
            var pageTypeName = PageModelMapper.GetPageTypeName(pageModelType);
            var pageType = Type.GetType(pageTypeName) ?? pageModelType.Assembly.GetType(pageTypeName);
            if (pageType == null)
                throw new InvalidOperationException($"{pageTypeName} (the page of {pageModelType.FullName}) is not found.");

            var page = (Page)Activator.CreateInstance(pageType);
            pageModel.WireEvents(page);
            pageModel.CurrentPage = page;
            pageModel.CoreMethods = new PageModelCoreMethods(page, pageModel);
            pageModel.Init(initData);
            page.BindingContext = pageModel;
            return page;
        }

        // Used until the app installs its own mapper: XPageModel -> XPage, XViewModel -> XView.
        sealed class SuffixMapper : IFreshPageModelMapper
        {
            public string GetPageTypeName(Type pageModelType)
            {
                var name = pageModelType.AssemblyQualifiedName;
                return name.Contains("PageModel") ? name.Replace("PageModel", "Page") : name.Replace("ViewModel", "View");
            }
        }
    }
}
