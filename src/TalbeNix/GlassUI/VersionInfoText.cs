/*
 * On Awake, puts the template into this object's TextMeshProUGUI with each %ver% replaced by
 * Application.version.
 */
using TMPro;
using UnityEngine;

namespace TalbeNix.GlassUI
{
    public class VersionInfoText : MonoBehaviour
    {
        public string template;

        void Awake()
        {
            GetComponent<TextMeshProUGUI>().text = template.Replace("%ver%", Application.version);
        }
    }
}
