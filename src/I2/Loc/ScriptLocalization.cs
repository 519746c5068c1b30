/*
 * Exposes translation lookup as a static wrapper plus generated read-only properties, one per
 * notification term. Each property getter passes a fixed term key to Get, which forwards it to
 * LocalizationManager.GetTranslation. The properties cache nothing themselves.
 */
using UnityEngine;

namespace I2.Loc
{
    public static class ScriptLocalization
    {
        /// <summary>
        /// Forwards every argument unchanged, so the defaults chosen here (FixForRTL true,
        /// applyParameters false, no override language) apply to every generated property below,
        /// since they pass only a term.
        /// </summary>
        public static string Get(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true, bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null)
        {
            return LocalizationManager.GetTranslation(Term, FixForRTL, maxLineLengthForRTL, ignoreRTLnumbers, applyParameters, localParametersRoot, overrideLanguage);
        }

        #region Auto-generated terms (DON'T EDIT)
        /// <summary>
        /// Each key is the class name, a slash, then the term with a colon before its last part;
        /// for example, puzzle_skip_body reads "Notification/puzzle_skip:body". Keys are looked up
        /// again on every read.
        /// </summary>
        public static class Notification
        {
            public static string puzzle_skip_body { get { return ScriptLocalization.Get("Notification/puzzle_skip:body"); } }
            public static string puzzle_skip_title { get { return ScriptLocalization.Get("Notification/puzzle_skip:title"); } }
            public static string training_hints_body { get { return ScriptLocalization.Get("Notification/training_hints:body"); } }
            public static string training_hints_title { get { return ScriptLocalization.Get("Notification/training_hints:title"); } }
            public static string world_almost_body { get { return ScriptLocalization.Get("Notification/world_almost:body"); } }
            /// <summary>
            /// The plural text is a separate term, and nothing here chooses between it and
            /// world_almost_body, so callers must pick.
            /// </summary>
            public static string world_almost_body_plural { get { return ScriptLocalization.Get("Notification/world_almost:body_plural"); } }
            public static string world_almost_title { get { return ScriptLocalization.Get("Notification/world_almost:title"); } }
            public static string world_appeal_body { get { return ScriptLocalization.Get("Notification/world_appeal:body"); } }
            public static string world_appeal_title { get { return ScriptLocalization.Get("Notification/world_appeal:title"); } }
            public static string world_unlocked_body { get { return ScriptLocalization.Get("Notification/world_unlocked:body"); } }
            public static string world_unlocked_title { get { return ScriptLocalization.Get("Notification/world_unlocked:title"); } }
            /// <summary>
            /// body1 and body2 are two independent terms under the same prefix, each fetched on its
            /// own.
            /// </summary>
            public static string world_waiting_body1 { get { return ScriptLocalization.Get("Notification/world_waiting:body1"); } }
            public static string world_waiting_body2 { get { return ScriptLocalization.Get("Notification/world_waiting:body2"); } }
            public static string world_waiting_title { get { return ScriptLocalization.Get("Notification/world_waiting:title"); } }
            /// <summary>
            /// These list body after title in reverse order, which has no effect because each
            /// property is independent.
            /// </summary>
            public static string infinite_ready_title { get { return ScriptLocalization.Get("Notification/infinite_ready:title"); } }
            public static string infinite_ready_body { get { return ScriptLocalization.Get("Notification/infinite_ready:body"); } }
        }
        #endregion
    }
}
