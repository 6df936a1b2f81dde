namespace BriraTor.ReportGui
{
    /// <summary>
    /// Hides or docks a tool window (MainWindow assigns the Actipro AutoHide/Dock methods).
    /// </summary>
    public delegate void ShowOrHideToolWindowFunction();

    /// <summary>
    /// True when the text fits the space it is shown in.
    /// </summary>
    public delegate bool CheckIfStringLengthIsOkFunction(string text);

    /// <summary>
    /// Base for objects whose names are shown cropped ("Long na...") to fit a given width.
    /// </summary>
    public abstract class CanHandleACroppableName
    {
        public abstract void UpdateCroppableString(CheckIfStringLengthIsOkFunction IsStringLengthOk);

        /// <summary>
        /// Sets croppedName to fullName when it fits, otherwise to the longest start of fullName
        /// that fits with "..." appended (just "..." when nothing fits).
        /// </summary>
        public virtual void UpdateCroppableString(string fullName, ref string croppedName, CheckIfStringLengthIsOkFunction IsStringLengthOk)
        {
            if (fullName == null) fullName = "";
            if (IsStringLengthOk(fullName))
            {
                croppedName = fullName;
                return;
            }
            int length = fullName.Length - 1;
            while (length > 0 && !IsStringLengthOk(fullName.Substring(0, length).TrimEnd() + "..."))
            {
                length--;
            }
            croppedName = fullName.Substring(0, length).TrimEnd() + "...";
        }
    }
}
