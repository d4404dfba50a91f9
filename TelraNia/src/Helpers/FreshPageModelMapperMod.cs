using System;
using FreshMvvm;

namespace TelraNia.Helpers
{
    /// <summary>
    /// Maps TelraNia.ViewModels.XViewModel to TelraNia.Views.XView, the naming every page pair
    /// follows.
    /// </summary>
    public class FreshPageModelMapperMod : IFreshPageModelMapper
    {
        public string GetPageTypeName(Type pageModelType)
        {
            return pageModelType.AssemblyQualifiedName
                .Replace(".ViewModels.", ".Views.")
                .Replace("ViewModel,", "View,");
        }
    }
}
