// Stand-in for the old IE WebControls TreeView (Microsoft.Web.UI.WebControls), which can't be had.
// Only the members the project calls. Nodes are kept in view state and rendered as nested links;
// a click opens the node's NavigateUrl in its Target and posts the node's index ("0.1") back.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Web;
using System.Web.UI;

namespace Microsoft.Web.UI.WebControls
{
    [Serializable]
    public class TreeNode
    {
        public string Text = "";
        public string NodeData = "";
        public string NavigateUrl = "";
        public string Target = "";
        /// <summary>
        /// Expanded is stored but ignored when rendering, so every child list is always written
        /// out. The IE WebControls TreeView shows a collapsed node's children only after it is
        /// expanded.
        /// </summary>
        public bool Expanded;
        [NonSerialized] internal TreeNode Parent;
        [NonSerialized] internal TreeView Tree;
        TreeNodeCollection nodes;

        public TreeNodeCollection Nodes
        {
            get { if (nodes == null) nodes = new TreeNodeCollection(null, this); return nodes; }
        }

        internal TreeNodeCollection Siblings { get { return Parent != null ? Parent.Nodes : Tree.Nodes; } }

        public string GetNodeIndex()
        {
            string index = Siblings.IndexOf(this).ToString();
            return Parent == null ? index : Parent.GetNodeIndex() + "." + index;
        }

        internal void Link(TreeView tree, TreeNode parent)
        {
            Tree = tree;
            Parent = parent;
            foreach (TreeNode child in Nodes) child.Link(tree, this);
        }
    }

    [Serializable]
    public class TreeNodeCollection : CollectionBase
    {
        [NonSerialized] internal TreeView Tree;
        [NonSerialized] internal TreeNode Owner;

        internal TreeNodeCollection(TreeView tree, TreeNode owner) { Tree = tree; Owner = owner; }

        public TreeNode this[int index] { get { return (TreeNode)List[index]; } }

        public void Add(TreeNode node)
        {
            List.Add(node);
            node.Link(Owner != null ? Owner.Tree : Tree, Owner);
        }

        public int IndexOf(TreeNode node) { return List.IndexOf(node); }
    }

    public class TreeView : Control, IPostBackDataHandler
    {
        TreeNodeCollection nodes;

        public TreeView() { nodes = new TreeNodeCollection(this, null); }

        public TreeNodeCollection Nodes { get { return nodes; } }

        public string Target
        {
            get { return (string)ViewState["Target"] ?? ""; }
            set { ViewState["Target"] = value; }
        }

        public string SelectedNodeIndex
        {
            get { return (string)ViewState["SelectedNodeIndex"] ?? ""; }
            set { ViewState["SelectedNodeIndex"] = value; }
        }

        public TreeNode GetNodeFromIndex(string index)
        {
            TreeNodeCollection level = nodes;
            TreeNode node = null;
            foreach (string part in index.Split('.'))
            {
                node = level[int.Parse(part)];
                level = node.Nodes;
            }
            return node;
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            Page.RegisterRequiresPostBack(this);
        }

        protected override object SaveViewState()
        {
            ArrayList list = new ArrayList();
            foreach (TreeNode node in nodes) list.Add(node);
            return new Pair(base.SaveViewState(), list);
        }

        protected override void LoadViewState(object savedState)
        {
            Pair pair = (Pair)savedState;
            base.LoadViewState(pair.First);
            nodes.Clear();
            foreach (TreeNode node in (ArrayList)pair.Second) nodes.Add(node);
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            string index = postCollection[postDataKey];
            if (index == null || index == SelectedNodeIndex) return false;
            SelectedNodeIndex = index;
            return true;
        }

        /// <summary>
        /// Empty here, so a changed selection raises no event, whereas the IE WebControls TreeView
        /// raises its SelectedIndexChange event.
        /// </summary>
        public void RaisePostDataChangedEvent() { }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            Page.ClientScript.GetPostBackEventReference(this, "");
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<input type=\"hidden\" name=\"" + UniqueID + "\" id=\"" + ClientID + "\" value=\"" + HttpUtility.HtmlAttributeEncode(SelectedNodeIndex) + "\" />");
            writer.Write("<div id=\"" + ClientID + "_tree\">");
            RenderNodes(writer, nodes);
            writer.Write("</div>");
        }

        void RenderNodes(HtmlTextWriter writer, TreeNodeCollection list)
        {
            writer.Write("<ul>");
            foreach (TreeNode node in list)
            {
                string index = node.GetNodeIndex();
                string target = node.Target != "" ? node.Target : Target;
                string select = "document.getElementById('" + ClientID + "').value='" + index + "';__doPostBack('','');";
                writer.Write("<li><a href=\"" + HttpUtility.HtmlAttributeEncode(node.NavigateUrl == "" ? "#" : node.NavigateUrl) + "\"");
                if (target != "") writer.Write(" target=\"" + HttpUtility.HtmlAttributeEncode(target) + "\"");
                writer.Write(" onclick=\"" + HttpUtility.HtmlAttributeEncode(select) + "\">" + HttpUtility.HtmlEncode(node.Text) + "</a>");
                if (node.Nodes.Count > 0) RenderNodes(writer, node.Nodes);
                writer.Write("</li>");
            }
            writer.Write("</ul>");
        }
    }
}
