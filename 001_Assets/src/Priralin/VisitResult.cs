namespace Priralin
{
    /// <summary>
    /// What a UIControlVisitor wants next: go on into the children, skip this control's children, or stop the whole visit.
    /// </summary>
    public enum VisitResult
    {
        Continue,
        SkipBranch,
        Abort
    }
}
