/*
 * Renders a paging bar for a grid and keeps the current page number and record count in ViewState,
 * so both survive postbacks. The host page sets RecordCount and the page-size list, then copies
 * the paging state into a DataGrid or GridView with SetPageGrid or SetPageGridView. Setting
 * RecordCount rebuilds the page dropdown and button states through SetEnable. The navigation
 * buttons, the page dropdown, the row-count list and the action buttons first update the state and
 * then raise NavigationClick, so subscribers reload data after the new page is stored. PageCount
 * is not stored; it is derived from RecordCount and the selected page size.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
namespace selraria.modules
{
	/// <summary>
	/// Summary description for Pager.
	/// </summary>
	public class Pager : System.Web.UI.UserControl
	{
        protected System.Web.UI.WebControls.Label lbrec;
        /// <summary>
        /// Shows RecordCount; SetPageGrid and SetPageGridView write it.
        /// </summary>
        protected System.Web.UI.WebControls.Label rec;
        protected System.Web.UI.WebControls.Label Label1;
        protected System.Web.UI.WebControls.Label LABEL2;
        /// <summary>
        /// Shows PageCount; SetEnable writes it.
        /// </summary>
        protected System.Web.UI.WebControls.Label lblTotal;
        protected System.Web.UI.WebControls.Label labOf;

        public System.Web.UI.WebControls.Label lb_num;
        public System.Web.UI.WebControls.Button btn_add;
        public System.Web.UI.WebControls.Button btn_modify;
        public System.Web.UI.WebControls.Button btn_Save;
        public System.Web.UI.WebControls.Button btn_Cancel;
        public System.Web.UI.WebControls.Button btnFirstPage;
        public System.Web.UI.WebControls.Button btnPrevPage;
        public System.Web.UI.WebControls.Button btnNextPage;
        public System.Web.UI.WebControls.Button btnLastPage;
        public System.Web.UI.WebControls.DropDownList ddl_page;
        public System.Web.UI.WebControls.DropDownList listRowNum;
        public System.Web.UI.WebControls.Button btn_del;
        public System.Web.UI.WebControls.Button btn_print;
        /// <summary>
        /// Holds the trimmed CommandArgument of the last action button handled by btn_Click, so
        /// NavigationClick subscribers can tell which action fired.
        /// </summary>
        public string msg = "";
		/*------------------------------------------------------------
		 * add event handler
		------------------------------------------------------------*/
		private System.EventHandler	navigationClick;
		/// <summary>
		/// Exposes the private delegate through synchronized add and remove accessors; the handlers
		/// below invoke it only after storing any new page index.
		/// </summary>
		public	event	System.EventHandler	NavigationClick
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add		{navigationClick	+=	value;}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove	{navigationClick	-=	value;}
		}
		
		/*------------------------------------------------------------
		 * event fire
		------------------------------------------------------------*/
		protected void btnGo_Click(object sender,EventArgs e)
		{
            // Only a Button sender moves the page; any other sender goes straight to SetEnable and
            // the event.
            Button btn = sender as Button;
            if (null != btn)
            {
                if (btn.CommandArgument.Trim() != null)
                    switch (btn.CommandArgument.Trim())
                    {
                        case "First":
                            // Page numbers here are 1-based; the grids receive CurrentPageIndex -
                            // 1.
                            ViewState["CurrentPageIndex"] = 1;
                            break;
                        case "Prev":
                            // Clamped at 1: Prev on page 1 stays on page 1.
                            ViewState["CurrentPageIndex"] = (CurrentPageIndex > 1) ? CurrentPageIndex - 1 : 1;
                            break;
                        case "Next":
                            // With PageCount 5, Next from page 3 gives 4, while Next from page 5
                            // stays on 5.
                            ViewState["CurrentPageIndex"] = (PageCount > CurrentPageIndex) ? CurrentPageIndex + 1 : PageCount;
                            break;
                        case "Last":
                            ViewState["CurrentPageIndex"] = PageCount;
                            break;
                        default:
                            break;
                    }
            }
            // Refreshes the dropdown and buttons before subscribers run, so they see the new page.
            SetEnable();
			if(navigationClick != null)
				navigationClick(sender,e);
		}
		
		protected void listRowNum_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// A new page size changes PageCount, so the index is reset; the setter clamps 0 up to
			// 1.
			CurrentPageIndex=0;
			if(navigationClick != null)
				navigationClick(sender,e);
		}

		/// <summary>
		/// Forwards the change without touching the paging state.
		/// </summary>
		private void listWidth_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(navigationClick != null)
				navigationClick(sender,e);
		}

		/// <summary>
		/// Styling, button states and the delete confirmation are set only on the first request;
		/// later requests rely on the controls' saved state.
		/// </summary>
		protected void Page_Load(object sender, EventArgs e)
		{
			if(!IsPostBack)
			{
				SetStyle();
				SetEnable();
                // The browser asks for confirmation before deleting; a false result from confirm
                // cancels the postback.
                this.btn_del.Attributes.Add("onclick", "javascript:return window.confirm('确定要删除吗?');");
			}
		}

		#region Web 窗体设计器生成的代码
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{    
		}
		#endregion

		/*------------------------------------------------------------
		 * self-defined method
		------------------------------------------------------------*/
		private void SetStyle()
		{
			// Shows a hand cursor over the four navigation buttons.
			btnFirstPage.Attributes["style"]="CURSOR: hand";
			btnLastPage.Attributes["style"]="CURSOR: hand";
			btnNextPage.Attributes["style"]="CURSOR: hand";
			btnPrevPage.Attributes["style"]="CURSOR: hand";
		}

		private void SetEnable()
		{
			// Rebuilds the page dropdown from 1 to PageCount on every call. The selected value
			// then matches an existing item because the CurrentPageIndex getter clamps to that
			// range.
			lblTotal.Text=PageCount.ToString();
			this.ddl_page.Items.Clear();
			for (int i = 1; i <= PageCount; i++)
			{
				this.ddl_page.Items.Add(System.Convert.ToString(i));
			}
			this.ddl_page.SelectedValue = this.CurrentPageIndex.ToString();
			
			//the button
			btnPrevPage.Enabled = false;
			btnNextPage.Enabled = false;

			// With a single page all four buttons are off; otherwise First and Prev need an
			// earlier page and Next and Last a later one. Example: page 1 of 3 enables only Next
			// and Last.
			if (PageCount > 1)
			{
				btnFirstPage.Enabled = (CurrentPageIndex > 1);
				btnPrevPage.Enabled = (CurrentPageIndex > 1);
				btnNextPage.Enabled = (CurrentPageIndex < PageCount);
				btnLastPage.Enabled = (CurrentPageIndex < PageCount);
			}
			else
			{
				btnFirstPage.Enabled = false;
				btnLastPage.Enabled = false;
				btnPrevPage.Enabled = false;
				btnNextPage.Enabled = false;
			}
		}

		//properties
		public int CurrentPageIndex
		{
			get
			{
				// A missing entry means page 1. The stored value is clamped again on read, because
				// RecordCount or page size may have shrunk PageCount since it was written: a
				// stored 7 with PageCount 4 reads as 4.
				object o = this.ViewState["CurrentPageIndex"];
				int i = (o == null)?1:(int)o;
				if(i>PageCount &&PageCount>0)
					return PageCount;
				else if(i<1)
					return 1;
				else 
					return i;
			}
			set
			{
				// Values below 1 become 1 and values above PageCount become PageCount before being
				// stored.
				int i = value;
				if(i < 1)
					i = 1;
				else if(i>PageCount)
					i = PageCount;

				this.ViewState["CurrentPageIndex"]=i;
			}
		}
	
		public int RecordCount
		{
			get
			{
				// Reads as 0 until a count has been stored.
				object o = this.ViewState["Recordcount"];
				return (o == null)?0:(int)o;
			}
			set
			{
				// Storing the count calls SetEnable, so the bar refreshes at once.
				this.ViewState["Recordcount"] = value;
				SetEnable();
			}
		}

		public int PagesRemain
		{
			// Pages after the current one; 0 on the last page.
			get{return PageCount - CurrentPageIndex;}
		}

		public int PageSize
		{
			set
			{
				// Selects the item whose value matches, then writes the same number into that
				// item's text.
				listRowNum.SelectedValue = Convert.ToString( value );
				listRowNum.SelectedItem.Text = Convert.ToString(value);
			}
			get
			{
				// Parses the selected item's value, so the list needs a selection with a numeric
				// value.
				return int.Parse(listRowNum.SelectedItem.Value.ToString());
			}
		}

		public int RecordsRemain
		{
			get
			{
				// Records after the current page. With 95 records, page size 10 and page 3 this
				// gives 95 - 30 = 65; on the last page it is 0.
				if(CurrentPageIndex < PageCount)
				{
					return RecordCount - CurrentPageIndex * PageSize;
				}
				else
				{
					return 0;
				}	
			}
		}

		public int PageCount
		{
			get
			{
				// Ceiling division: 95 records at 10 per page give 10 pages. Zero records still
				// report one page.
				return RecordCount>0?
					(int)Math.Ceiling(((double)RecordCount)/((double)PageSize))
					:1;
			}
		}

		//methods
		public void SetPageSizeList(int[] v, int index)
		{
			// An empty array or an index past the end leaves the list unchanged.
			if(v.Length < 1) return;
			if(index > v.Length-1) return;

			listRowNum.Items.Clear();
			for(int i = 0; i<v.Length; i++)
			{
				// Each size becomes an item whose text and value are the same number.
				listRowNum.Items.Add(new ListItem(v[i].ToString(),v[i].ToString()));
			}
			listRowNum.Items[index].Selected = true;
		}

		public void SetPageGrid(DataGrid dg)
		{
			// Grids count pages from 0 and this control counts from 1, hence the -1.
			dg.CurrentPageIndex = CurrentPageIndex-1;
			dg.PageSize = PageSize;
			rec.Text=System.Convert.ToString(RecordCount);
		}
        public void SetPageGridView(GridView gv)
        {
            gv.PageIndex = CurrentPageIndex - 1;
            gv.PageSize = PageSize;
            rec.Text = System.Convert.ToString(RecordCount);
        }

        protected void btn_Click(object sender, System.EventArgs e)
        {
            Button btn = sender as Button;
            // Records the action's CommandArgument before raising NavigationClick; the page state
            // is left alone.
            this.msg = btn.CommandArgument.Trim();
            if (navigationClick != null)
                navigationClick(sender, e);
        }

        protected void ddl_page_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A value that does not parse becomes -1, which the range check rejects.
            int pindex = -1;
            try
            {
                pindex = int.Parse(ddl_page.SelectedValue);
            }
            catch
            {
                pindex = -1;
            }
            // Out-of-range or unparsable selections return before SetEnable, so no event is
            // raised. The value goes straight into ViewState because this check already keeps it
            // within 1..PageCount.
            if (pindex > 0 && pindex <= PageCount)
            {
                this.ViewState["CurrentPageIndex"] = pindex;
            }
            else
            {
                return;
            }
            SetEnable();
            if (navigationClick != null)
                navigationClick(sender, e);
        }
	}
}
