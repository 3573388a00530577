// Stand-in for I2.Loc.Localize (I2 Localization's component): shows its term's translation in the text on its object.
using TMPro;
using UnityEngine;

namespace I2.Loc
{
    public class Localize : MonoBehaviour
    {
        [SerializeField] private string m_Term;

        public string Term
        {
            get => m_Term;
            set
            {
                m_Term = value;
                OnLocalize();
            }
        }

        private void OnEnable()
        {
            LocalizationManager.OnLocalizeEvent += OnLocalize;
            OnLocalize();
        }

        private void OnDisable()
        {
            LocalizationManager.OnLocalizeEvent -= OnLocalize;
        }

        // a term with no translation leaves the text as it is
        public void OnLocalize()
        {
            var target = GetComponent<TMP_Text>();
            if (target != null && LocalizationManager.TryGetTranslation(m_Term, out string translation))
                target.text = translation;
        }
    }
}
