using System.Collections.ObjectModel;

namespace Drametix.GeODinXtn.AGP.UI
{
    /// <summary>
    /// Node of the explorer tree; it registers itself as the node of its item.
    /// </summary>
    public class GoNode
    {
        public GoNode(GoItem item)
        {
            Item = item;
            Item.Node = this;
            Children = new ObservableCollection<GoNode>();
        }

        public GoItem Item { get; private set; }

        public string Text { get { return Item.Text; } }

        public ObservableCollection<GoNode> Children { get; private set; }
    }

    /// <summary>
    /// Node of a query; the query builder edits its query.
    /// </summary>
    public class GoNodeQry : GoNode
    {
        public GoNodeQry(GoQuery query)
            : base(query)
        {
        }

        public GoQuery Query { get { return (GoQuery)Item; } }
    }
}
