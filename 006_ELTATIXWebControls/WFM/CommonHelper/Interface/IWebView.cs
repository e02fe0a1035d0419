using System;
using System.Collections;
using System.Collections.Generic;
using System.Web.Mvc;
using WFM.CommonHelper.Helperclasses;

namespace WFM.CommonHelper.Interface
{
    /// <summary>Localized strings and objects of a view, a model or a resource bundle.</summary>
    public interface ILocalizedResources
    {
        /// <summary>
        /// WFMNav calls this before GetResourceString and shows the plain name when it returns
        /// false.
        /// </summary>
        bool HasResource(string resourceName);
        string GetResourceString(string resourceName);
        T GetResourceObject<T>(string resourceName);
    }

    /// <summary>A rendering view as the helpers see it: its Ui helper, model, parent view and resources.</summary>
    public interface IWebView : ILocalizedResources
    {
        UiHelper Ui { get; }
        object Model { get; }
        object ViewBag { get; }
        object ParentModel { get; }
        IWebView ParentView { get; }
        bool IsReadOnly { get; }
    }

    /// <summary>Gives the display names of models of a type by their keys.</summary>
    public interface IModelNames
    {
        IEnumerable<string> GetModelNames(Type modelType, IEnumerable keys);
    }

    /// <summary>A row model that adds to the metadata of its own properties (e.g. per-row links).</summary>
    public interface IViewModel
    {
        /// <summary>
        /// Called with the metadata of one cell of this row. Link settings it adds take the place
        /// of the column's own (see GetRowModelMetadata and ConfiguerLinkColumn).
        /// </summary>
        void AugmentModelMetadata(ModelMetadata metadata);
    }
}
