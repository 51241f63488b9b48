namespace ZentaTor.BriraTia.Model.Patterns
{
    /// <summary>
    /// Marker of visitor objects; each assembly casts it to its own visitor interface.
    /// </summary>
    public interface IVisitor
    {
    }
}
