namespace WFM.WebControls
{
    using WFM.CommonHelper.Helperclasses;

    /// <summary>
    /// Methods for configuring and rendering select buttons
    /// </summary>
    public static class UiHelper_SelectButton
    {
        /// <summary>
        /// Starts configuring a select button containing the given icon and text.
        /// 
        /// Text is never omitted.
        /// </summary>
        /// <param name="fieldName">Name of the field written by this select button</param>
        /// <param name="displayText">The text to display</param>
        /// <param name="icon">The icon to display</param>
        /// <param name="iconSize">Size of the rendered icon</param>
        /// <param name="htmlAttributes">Additional HTML attributes</param>
        public static SelectButtonBuilder SelectIconButton(this UiHelper ui, string fieldName, string displayText, Icons icon,
            IconSize iconSize, object htmlAttributes = null)
        {
            // The arguments are checked here, so a null helper, a null icon or size, or an empty
            // field name or text fails now rather than when the button renders.
            Ensure.ArgumentNotNull("ui", ui);
            Ensure.ArgumentNotEmpty("fieldName", fieldName);
            Ensure.ArgumentNotEmpty("displayText", displayText);
            Ensure.ArgumentNotNull("icon", icon);
            Ensure.ArgumentNotNull("iconSize", iconSize);

            // Only the field name, text, icon, icon size and HTML attributes reach the builder.
            // The other builder slots are passed as null.
            return new SelectButtonBuilder(ui, fieldName, displayText, null, null, null, null, htmlAttributes, false, isIconButton: true, icon: icon, iconSize: iconSize);
        }
    }
}
