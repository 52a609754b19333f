using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A level's button on the level select screen. Switching its Toggle on selects the level in the
/// menu.
/// </summary>
public class LevelButton : MonoBehaviour
{
    public int LevelSceneIndex;
    public bool locked;

    void Awake()
    {
        GetComponent<Toggle>().onValueChanged.AddListener(OnToggleValueChanged);
    }

    void OnToggleValueChanged(bool isOn)
    {
        // MenuManager already selected it when it is the one switching the toggle on.
        if (isOn && MenuManager.Instance.SelectedLevelButton != this)
        {
            MenuManager.Instance.SetSelectedLevelButton(this);
        }
    }

    public void SetLockState(bool isLocked)
    {
        locked = isLocked;
    }
}
