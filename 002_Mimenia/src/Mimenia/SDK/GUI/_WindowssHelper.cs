/*
 * Extension methods on the WindowBase.WindowSettings flags enum. Each one masks a single flag with
 * a bitwise AND and reports whether any bit of it is set, so callers can read combined settings
 * one flag at a time.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mimenia.SDK.GUI
{
    public static class _WindowssHelper
    {
        // Check whether a flag is set
        public static bool IsManualCloseOnly(this WindowBase.WindowSettings _settings)
        {
            // For example, ManualCloseOnly | HideMainUI gives true here and false from
            // IsTransparentBack.
            return ((_settings & WindowBase.WindowSettings.ManualCloseOnly) > 0);
        }

        public static bool IsNoCloseallOnOpen(this WindowBase.WindowSettings _settings)
        {
            return ((_settings & WindowBase.WindowSettings.NoCloseallOnOpen) > 0);
        }

        public static bool IsHideDarkBack(this WindowBase.WindowSettings _settings)
        {
            return ((_settings & WindowBase.WindowSettings.HideDarkBack) > 0);
        }

        public static bool IsTransparentBack(this WindowBase.WindowSettings _settings)
        {
            return ((_settings & WindowBase.WindowSettings.TransparentBack) > 0);
        }

        public static bool IsHideMainUI(this WindowBase.WindowSettings _settings)
        {
            return ((_settings & WindowBase.WindowSettings.HideMainUI) > 0);
        }


        /// <summary>
        /// Tests the CloseAll flag, although the method's name differs from the flag's name.
        /// </summary>
        public static bool ForcedCloseAllWindows(this WindowBase.WindowSettings _settings)
        {
            return ((_settings & WindowBase.WindowSettings.CloseAll) > 0);
        }
    }
}
