// Stand-in for FreshMvvm's IFreshPageModelMapper: names the page type for a page model type.
using System;

namespace FreshMvvm
{
    public interface IFreshPageModelMapper
    {
        string GetPageTypeName(Type pageModelType);
    }
}
