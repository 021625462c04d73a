/*
 * Writes the selected indexes of two TMP dropdowns into a text element when the button is clicked.
 */
using UnityEngine;
using TMPro;

public class DropdownSample : MonoBehaviour
{
    [SerializeField]
    TextMeshProUGUI text;
    [SerializeField]
    TMP_Dropdown dropdownWithoutPlaceholder;
    [SerializeField]
    TMP_Dropdown dropdownWithPlaceholder;

    public void OnButtonClick()
    {
        // A value of -1 in the placeholder dropdown means nothing has been chosen, so an error
        // message is shown instead.
        text.text = dropdownWithPlaceholder.value > -1
                  ? "Selected values:\n"
                  + dropdownWithoutPlaceholder.value + " - " + dropdownWithPlaceholder.value
                  : "Error: Please make a selection";
    }
}
