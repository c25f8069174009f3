namespace BelveNex.Plugins.Dissection.Binders
{
    /// <summary>The accessibility engine that a window step's object filters use.</summary>
    public enum AccessibilityEngine
    {
        All,
        JavaAccessBridge,
        Automation,
        ActiveAccessibility,
        OverrideActiveAccessibility
    }
}
