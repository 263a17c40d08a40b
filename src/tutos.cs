/// <summary>
/// Gameplay tutorial pop-ups; TutorialPopUpManager maps each one to its "tuto.*" text key.
/// </summary>
public enum tutos
{
    crouch,
    shock,
    climb,
    ledges,
    treillis,
    quest,
    note,
    map,
    photo,
    elec,
    look,
    mapTrack,
    squeak,
    speakfollower
}
