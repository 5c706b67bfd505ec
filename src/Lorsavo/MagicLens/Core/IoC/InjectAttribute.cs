using System;

namespace Lorsavo.MagicLens.Core.IoC
{
    /// <summary>
    /// Marks a field that IoCContainer.Instance.BuildUp fills from the container.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class InjectAttribute : Attribute
    {
    }
}
