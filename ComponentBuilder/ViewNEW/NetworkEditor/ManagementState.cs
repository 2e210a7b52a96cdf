/*
 * Lists the network editor's interaction modes: neutral, adding, rerouting or removing elements,
 * assigning components, defining sources, sinks, sizes and operations, copying to all instances,
 * and multi-select.
 */
namespace ComponentBuilder.ViewNEW.NetworkEditor
{
    /// <summary>
    /// Properties of the state of network editor
    /// </summary>
    public enum ManagementState
    {
        /// <summary>
        /// Explicit values keep each mode's number fixed even if members are reordered.
        /// </summary>
        NEUTRAL              = 0,
        ADD_NODE             = 1,
        ADD_EDGE             = 2,
        ADD_NETWORK          = 3,
        REROUTE_EDGE         = 4,
        REMOVE               = 5,
        ASSIGN_COMP          = 6,
        DISASSOC_COMP        = 7,
        DEFINE_SOURCE        = 8,
        DEFINE_SINK          = 9,
        DEFINE_SIZE_OF_COMP  = 10,
        DEFINE_OPERATIONS_IN_NODE=11,
        COPY_OPERATION_TO_ALL_INST = 12,
        COPY_SIZE_TO_ALL_INST = 13,
        MULTI_SELECT = 14,
    };
}
