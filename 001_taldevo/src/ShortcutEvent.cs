/*
 * Event for adding or removing a shortcut, identified by icon, id and name, by id alone, or by a
 * Skill. Fields a constructor does not set stay null.
 */
namespace taldevo
{
    public class ShortcutEvent
    {
        public bool isAdd;
        public string icon;
        public string id;
        public string name;

        public Skill skill;

        public ShortcutEvent(bool isAdd, string icon, string id, string name)
        {
            this.isAdd = isAdd;
            this.icon = icon;
            this.id = id;
            this.name = name;
        }

        public ShortcutEvent(bool isAdd, string id)
        {
            this.isAdd = isAdd;
            this.id = id;
        }

        public ShortcutEvent(bool isAdd, Skill skill)
        {
            this.isAdd = isAdd;
            this.skill = skill;
        }
    }
}
