// Stand-in for the TSGUI framework's TSRadioButtonGroup: the Buttons below it are options, one selected at
// a time. Clicking an option selects it and raises OnOptionSelected with its index; SetSelectedIndex
// selects from code without raising it. The selected option's button is not interactable.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TSGUI
{
    public class TSRadioButtonGroup : MonoBehaviour
    {
        public event Action<int> OnOptionSelected;

        private Button[] options;
        private int selectedIndex = -1;

        private Button[] Options
        {
            get
            {
                if (options == null)
                {
                    options = GetComponentsInChildren<Button>(true);
                    for (int i = 0; i < options.Length; i++)
                    {
                        int index = i;
                        options[i].onClick.AddListener(() => OnOptionClicked(index));
                    }
                }
                return options;
            }
        }

        private void Awake()
        {
            ShowSelection();
        }

        public void SetSelectedIndex(int index)
        {
            selectedIndex = index;
            ShowSelection();
        }

        private void OnOptionClicked(int index)
        {
            if (index == selectedIndex)
            {
                return;
            }
            SetSelectedIndex(index);
            if (OnOptionSelected != null)
            {
                OnOptionSelected(index);
            }
        }

        private void ShowSelection()
        {
            Button[] buttons = Options;
            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i].interactable = i != selectedIndex;
            }
        }
    }
}
