namespace Priralin
{
	// Visits the controls of a tree, parent before children (UIControl.Accept).
	public interface UIControlVisitor
	{
		VisitResult Visit( UIControl c, int depth );
	}
}
