/*
 * Defines a separate InControl action set for cheat inputs, and the constructor creates eight
 * actions and binds them at once through InitBindings. Every binding is a gamepad control, except
 * that cheat_time also answers to the R key.
 */
using InControl;

public class CheatsActionsSet : PlayerActionSet
{
    public PlayerAction Cheat;
    
    public PlayerAction cheat_Jump;
    public PlayerAction cheat_time;
    public PlayerAction cheat_addHappiness;
    public PlayerAction cheat_validateKbox;
    public PlayerAction cheat_maxEnergy;
    public PlayerAction cheat_save;
    public PlayerAction cheat_achievementDebug;
    
    public CheatsActionsSet()
    {
        Cheat = this.CreatePlayerAction("cheat");
        cheat_Jump = CreatePlayerAction("cheat jump");
        cheat_time = CreatePlayerAction("cheat time");
        cheat_addHappiness = CreatePlayerAction("cheat happ");
        cheat_validateKbox = CreatePlayerAction("cheat valixdatekbox");
        cheat_maxEnergy = CreatePlayerAction("cheat enery");
        cheat_save = CreatePlayerAction("cheat save");
        cheat_achievementDebug = CreatePlayerAction("cheat_achievementDebug");

        InitBindings();
    }


    public void InitBindings()
    {
        Cheat.AddDefaultBinding(InputControlType.RightBumper);
        // cheat_Jump and cheat_achievementDebug both take LeftStickButton as default, so one press
        // sets both actions.
        cheat_Jump.AddDefaultBinding(InputControlType.LeftStickButton);
        
        cheat_time.AddDefaultBinding(InputControlType.RightStickButton);
        cheat_time.AddDefaultBinding(Key.R);

        // Each of the four D-pad directions maps to one cheat action.
        cheat_validateKbox.AddDefaultBinding(InputControlType.DPadLeft);
        cheat_addHappiness.AddDefaultBinding((InputControlType.DPadUp));
        cheat_maxEnergy.AddDefaultBinding(InputControlType.DPadRight);
        cheat_save.AddDefaultBinding(InputControlType.DPadDown);
        cheat_achievementDebug.AddDefaultBinding(InputControlType.LeftStickButton);
    }
}
