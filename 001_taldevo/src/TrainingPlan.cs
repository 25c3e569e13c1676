/*
 * Integer message codes from 9001 to 9007 for refreshing, searching, building and editing training
 * plans and their shortcuts.
 */
namespace taldevo
{
    public class TRAININGPLAN
    {
        public const int PLAN_LIST_REFRESH = 9001;
        public const int PLAN_ID_SEARCH_IN_SHORTCUT = 9002;
        public const int PLAN_BUILD_SHORTCUT = 9003;
        public const int PLAN_EDIT_SHORTCUT = 9004;

        public const int PLAN_GET_EDIT = 9005;
        public const int PLAN_ADD = 9006;

        public const int LOADED_PLANLIST = 9007;
    }
}
