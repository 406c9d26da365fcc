namespace CYVEFEN.SimAntics.Model
{
    /// <summary>
    /// Indices into an avatar's person data. The Pellenor rules keep their own state at 101..234
    /// and cast those numbers to this type.
    /// </summary>
    public enum VMPersonDataVariable : short
    {
        CookingSkill = 10,
        CharismaSkill = 11,
        MechanicalSkill = 12,
        CreativitySkill = 15,
        BodySkill = 17,
        LogicSkill = 18,
        IsHousemate = 62,
        Gender = 65
    }
}
