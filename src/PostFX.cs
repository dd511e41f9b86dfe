namespace rock_a_block
{
    /// <summary>
    /// Post-processing (depth of field) holder. PlatformerGame.DOF and Level.postFX are declared
    /// with it, but nothing creates or uses one, so it has no members.
    /// </summary>
    public class PostFX
    {
    }
}
