using UnityEngine;
using Rugs.XNet;

namespace Rugs.XNet
{
    /// <summary>
    /// This class is a template for adding new abstract base classes
    /// This defines the constructors and functions required to derive from this class
    /// and function as an XNet module.
    /// </summary>
    public abstract class TemplateClass
    {
        protected TemplateClass() { }
    }
}
