/*
 * Writes both dropdowns' selected indices into the text when the button is clicked.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

namespace TMPro.Examples
{
    public class DropdownSample : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI text;

        [SerializeField]
        private TMP_Dropdown dropdownWithoutPlaceholder;

        [SerializeField]
        private TMP_Dropdown dropdownWithPlaceholder;

        public void OnButtonClick()
        {
            // Only the dropdown with a placeholder is checked, since a value of -1 there means
            // nothing has been chosen yet.
            text.text =
                dropdownWithPlaceholder.value > -1 ?
                ("Selected values:" +
                "\n" + dropdownWithoutPlaceholder.value.ToString() +
                " - " + dropdownWithPlaceholder.value.ToString()) :
                "Error: Please make a selection";
        }
    }
}
