



/*
 * Classifies a node's role in a flow: interior, source or sink.
 */
namespace ComponentBuilder.ViewNEW.NetworkEditor.GraphUIE_FlNet
{
    public enum NodePosInFlow { INTERIOR=0, SOURCE=1, SINK=2};
}
