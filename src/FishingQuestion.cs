using System;

/// <summary>
/// One part of the fishing minigame: each request asks for minIngredients up to maxIngredients
/// (excluded) of one ingredient, and the part is found after requestCounts requests.
/// </summary>
[Serializable]
public class FishingQuestion
{
    public int minIngredients;
    public int maxIngredients;
    public int requestCounts;
}
