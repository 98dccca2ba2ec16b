using UnityEngine;

namespace ProjectParadise
{
    /// <summary>
    /// One avatar of the ServerSideManager lists: its picture, map pine and resource bonuses.
    /// Name and gender are written at run time when a player or a CPU takes the avatar; Opened
    /// marks an avatar that may be drawn for a CPU.
    /// </summary>
    [System.Serializable]
    public class AvatarInfo
    {
        [SerializeField]
        private int _id;
        [SerializeField]
        private string _name;
        [SerializeField]
        private Gender _gender;
        [SerializeField]
        private Sprite _avatarImage;
        [SerializeField]
        private Transform _pine;
        [SerializeField]
        private bool _opened;
        [SerializeField]
        private int _technologyBonus;
        [SerializeField]
        private int _knowledgeBonus;
        [SerializeField]
        private int _talentBonus;
        [SerializeField]
        private int _peopleBonus;
        [SerializeField]
        private int _naturalBonus;

        public int Id
        {
            get { return _id; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public Gender GenderAvatar
        {
            get { return _gender; }
            set { _gender = value; }
        }

        public Sprite AvatarImage
        {
            get { return _avatarImage; }
        }

        public Transform Pine
        {
            get { return _pine; }
        }

        public bool Opened
        {
            get { return _opened; }
        }

        public int TechnologyBonus
        {
            get { return _technologyBonus; }
        }

        public int KnowledgeBonus
        {
            get { return _knowledgeBonus; }
        }

        public int TalentBonus
        {
            get { return _talentBonus; }
        }

        public int PeopleBonus
        {
            get { return _peopleBonus; }
        }

        public int NaturalBonus
        {
            get { return _naturalBonus; }
        }

        public void Open()
        {
            _opened = true;
        }
    }
}
