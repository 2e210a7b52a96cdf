/*
 * Two chainable filters for network list entries: one delegates to a filter over the underlying
 * FlowNetwork, the other tests a regular expression against the network's name. The network filter
 * rejects any other entry type, while the regex filter throws for it.
 */
using SIMULTAN.UI.Filters;
using System;

namespace ComponentBuilder.ViewNEW.NetworkList
{
    #region By network

    public class NetworkListNetworkFilter : ChainableFilter<BaseNetworkListVM>
    {
        private IFilter<ParameterStructure.FlowNetworks.FlowNetwork> networkFilter;

        public NetworkListNetworkFilter(IFilter<ParameterStructure.FlowNetworks.FlowNetwork> networkFilter, IFilter<BaseNetworkListVM> chainedFilter) : base(chainedFilter)
        {
            // A null network filter is refused at construction, so IsMatchInternal can call it
            // without a check.
            if (networkFilter == null) throw new ArgumentNullException(nameof(networkFilter));
            this.networkFilter = networkFilter;
        }

        protected override bool IsMatchInternal(BaseNetworkListVM item)
        {
            if (item is NetworkListNetworkVM net)
            {
                return this.networkFilter.IsMatch(net.Network);
            }
            return false;

        }
    }

    #endregion

    public class NetworkListRegexFilter : BaseRegexFilter<BaseNetworkListVM>
    {
        /// <summary>
        /// The chained filter is optional here and defaults to null.
        /// </summary>
        public NetworkListRegexFilter(System.Text.RegularExpressions.Regex filter, IFilter<BaseNetworkListVM> chainedFilter = null) : base(filter, chainedFilter)
        {
        }

        protected override bool IsMatchInternal(BaseNetworkListVM networkListItem)
        {
            if (networkListItem is NetworkListNetworkVM net) 
                return this.Filter.IsMatch(net.Name);
            throw new NotSupportedException("Type not supported");
        }
    }
}
