/*
 * Resource lookups behind ILocalizedResources. AssemblyLocalizedResources reads a ResourceManager,
 * trying a model-prefixed name as well. UnlocalizedResources answers every non-empty name with the
 * name itself. ChainedLocalizedResources asks its links in order and lets the first one that has
 * the resource answer, so UnlocalizedResources belongs at the end of a chain as the fallback.
 */
using System.Linq;
using System.Resources;
using WFM.CommonHelper.Interface;

namespace WFM.CommonHelper.Helperclasses
{
    /// <summary>The last link of a resource chain: a resource's text is its own name.</summary>
    public class UnlocalizedResources : ILocalizedResources
    {
        /// <summary>
        /// Every non-empty name counts as present, so any lookup that reaches this link succeeds.
        /// </summary>
        public bool HasResource(string resourceName) { return !string.IsNullOrEmpty(resourceName); }
        public string GetResourceString(string resourceName) { return resourceName; }
        /// <summary>
        /// Only a T that a string can be, such as string or object, receives the name; any other T
        /// gives default(T).
        /// </summary>
        public T GetResourceObject<T>(string resourceName) { return resourceName is T ? (T)(object)resourceName : default(T); }
    }

    /// <summary>The resources of a resource bundle; model property names are also found under "{modelPrefix}_{name}".</summary>
    public class AssemblyLocalizedResources : ILocalizedResources
    {
        private readonly ResourceManager m_Resources;
        private readonly string m_ModelPrefix;

        public AssemblyLocalizedResources(ResourceManager resources, string modelPrefix)
        {
            m_Resources = resources;
            m_ModelPrefix = modelPrefix;
        }

        private object Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            // The exact name is tried first, then the prefixed one, e.g. prefix "Issue" and name
            // "Title" try "Title" and then "Issue_Title".
            return m_Resources.GetObject(name) ?? (string.IsNullOrEmpty(m_ModelPrefix) ? null : m_Resources.GetObject(m_ModelPrefix + "_" + name));
        }

        public bool HasResource(string resourceName) { return Find(resourceName) != null; }
        /// <summary>
        /// A resource that exists but is not a string gives null here, even though HasResource is
        /// true.
        /// </summary>
        public string GetResourceString(string resourceName) { return Find(resourceName) as string; }
        public T GetResourceObject<T>(string resourceName) { object o = Find(resourceName); return o is T ? (T)o : default(T); }
    }

    /// <summary>Resources looked up along a chain (e.g. model, view, parent view, unlocalized): the first that has one answers.</summary>
    public class ChainedLocalizedResources : ILocalizedResources
    {
        private readonly ILocalizedResources[] m_Chain;

        public ChainedLocalizedResources(params ILocalizedResources[] chain)
        {
            // A null chain and null entries are dropped, so an empty chain reports no resources.
            m_Chain = (chain ?? new ILocalizedResources[0]).Where(r => r != null).ToArray();
        }

        /// <summary>
        /// The order of the links decides the answer: the first link with the resource is used even
        /// if its value is null for the requested type, and later links are not asked.
        /// </summary>
        private ILocalizedResources Owner(string name) { return m_Chain.FirstOrDefault(r => r.HasResource(name)); }

        public bool HasResource(string resourceName) { return Owner(resourceName) != null; }
        public string GetResourceString(string resourceName) { var r = Owner(resourceName); return r == null ? null : r.GetResourceString(resourceName); }
        public T GetResourceObject<T>(string resourceName) { var r = Owner(resourceName); return r == null ? default(T) : r.GetResourceObject<T>(resourceName); }
    }
}
