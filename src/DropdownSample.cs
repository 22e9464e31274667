using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class DropdownSample : MonoBehaviour
{
    // These objects can be assigned through the Inspector
    [SerializeField] TextMeshProUGUI text;
    [SerializeField] TMP_Dropdown dropdownWithoutPlaceholder;
    [SerializeField] TMP_Dropdown dropdownWithPlaceholder;
    
    /// <summary>
    /// A value of -1 means no selection, which a dropdown with a placeholder can hold; only then is
    /// the error shown.
    /// </summary>
    public void OnButtonClick()
    {
        // Check to see if the selected item (int value) is greater than -1
        text.text = dropdownWithPlaceholder.value > -1 ? "Selected values:\n" + dropdownWithoutPlaceholder.value + " - " + dropdownWithPlaceholder.value : "Error: Please make a selection";
    }
}
