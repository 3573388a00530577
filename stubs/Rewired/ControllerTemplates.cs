// Stand-in for Rewired's controller-template interfaces that the tree's IFlightPedalsTemplate builds on.
namespace Rewired
{
    public interface IControllerTemplate
    {
    }

    public interface IControllerTemplateAxis
    {
    }
}
