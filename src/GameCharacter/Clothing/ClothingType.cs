namespace Assets.Scripts.GameCharacter.Clothing
{
    /// <summary>
    /// A clothing slot; a character wears at most one article per slot.
    /// </summary>
    public enum ClothingType
    {
        Hat,
        Hair,
        Face,
        Shirt,
        Pants,
        Shoes,
        Back,
        Accessory
    }
}
