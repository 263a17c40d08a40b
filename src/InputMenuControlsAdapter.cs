/*
 * Polls each frame until UI_Manager exposes MenuInputs, then hands that set's Submit, Cancel and
 * Move actions to the required InControlInputModule once. After that, Update returns at once.
 */
using UnityEngine;
using InControl;

[RequireComponent(typeof (InControlInputModule))]
public class InputMenuControlsAdapter : MonoBehaviour
{
    public InControlInputModule inputModule;
    public UI_Manager uiManager;
   
    public MenuActionsSet actions;
    private bool initialized;


    private void Update()
    {
        
        if (initialized)
        {
            return;
        }

        if (uiManager.MenuInputs != null)
        {
            Initialize(uiManager.MenuInputs);
           

        }
    }

    private	void Initialize( MenuActionsSet set )
    {

        // Set first so that Update stops retrying on later frames.
        initialized = true;
        actions = set;
        
        inputModule.SubmitAction = actions.Submit;
        inputModule.CancelAction = actions.Cancel;
        inputModule.MoveAction = actions.Move;
    }
}
