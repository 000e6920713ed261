/*
 * Turns two date-time strings into working time and shows it as days of seven hours plus leftover
 * hours. Time between 12:00 and 13:30 is not counted. Button1_Click does all the work: it parses
 * tb1 and tb2 and measures the time outside that break. It then rounds up to whole hours and
 * writes a text form to tb3 and a two-place decimal day count to tb4. Both text boxes are declared
 * as fields further down.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace selraria.aspx.jq
{
	/// <summary>
	/// WebForm1 的摘要说明。
	/// </summary>
	public class WebForm1 : System.Web.UI.Page
	{
		protected System.Web.UI.HtmlControls.HtmlForm form1;
		protected System.Web.UI.WebControls.TextBox tb1;
		protected System.Web.UI.WebControls.TextBox tb2;
		protected System.Web.UI.WebControls.Button Button1;
		protected System.Web.UI.WebControls.Button Button2;

		protected void Page_Load(object sender, System.EventArgs e)
		{
		}

		protected System.Web.UI.WebControls.Label Label1;

		protected void Button1_Click(object sender, System.EventArgs e)
		{
			// Text that cannot be parsed as a date throws here. Only hour and minute are kept
			// below, so seconds are dropped.
			DateTime t1 = Convert.ToDateTime(tb1.Text);
			DateTime t2 = Convert.ToDateTime(tb2.Text);
			TimeSpan ts1 = new TimeSpan(t1.Hour,t1.Minute,0);
			TimeSpan ts2 = new TimeSpan(t2.Hour,t2.Minute,0);

			// Fixed schedule: the last day of a span starts at 08:30, lunch runs 12:00 to 13:30,
			// and the day ends at 17:00. The two blocks of 3:30 make the seven-hour day used
			// below.
			TimeSpan all = new TimeSpan(8,30,0);
			TimeSpan out1 = new TimeSpan(12,0,0);
			TimeSpan in1 = new TimeSpan(13,30,0);
			TimeSpan out2 = new TimeSpan(17,0,0);

			TimeSpan ts=new TimeSpan();
			TimeSpan tx1=new TimeSpan();
			TimeSpan tx2=new TimeSpan();

			TimeSpan subtrct = t2.Subtract(t1);
			// Calendar days between the two dates. Zero means both times fall on one day, and only
			// the same-day branch runs.
			int d = (t2.Date - t1.Date).Days;
			if (d==0)
			{
				if (ts1 < out1) 
				{
					if (ts2 < out1)
					{
						ts = ts2.Subtract(ts1).Duration();
					}
					if (ts2 >= out1 && ts2 < in1)
						ts = out1.Subtract(ts1).Duration();
					// Example: 10:00 to 15:00 gives 2:00 before lunch plus 1:30 after it, 3:30 in
					// all.
					if (ts2 >= in1)
						ts = out1.Subtract(ts1).Duration() + ts2.Subtract(in1).Duration();
				}
				else if (ts1 >= out1 && ts1 < in1)
				{
					if (ts2 >= out1 && ts2 < in1)
						ts = ts2 - ts2;			//0
					if (ts2 >= in1)
						ts = ts2.Subtract(in1).Duration();
				}
				else 
				{
					ts = ts2.Subtract(ts1).Duration();
				}
			}
			else
			{
				// Across days, the first day counts from the start time to 17:00 without lunch,
				// and the last day counts from 08:30 to the end time. Whole days between them are
				// carried by d.
				if (ts1 < out1)
				{
					tx1 = out1.Subtract(ts1).Duration();
					tx2 = out2.Subtract(in1).Duration();
					ts = tx1 +tx2;
				}
				else if (ts1 >= out1 && ts1 <=in1)
					ts = out2.Subtract(in1).Duration();
				else 
					ts = out2.Subtract(ts1).Duration();

				if (ts2 < out1)
					ts += ts2.Subtract(all).Duration();
				else if (ts2 >= out1 && ts2 <= in1)
					ts += out1.Subtract(all).Duration();
				else 
					ts += out1.Subtract(all).Duration() + ts2.Subtract(in1).Duration();
			}
			// Leftover minutes round up to a full hour, so 3:30 becomes 4.
			int h =ts.Hours ;
			if (ts.Minutes >0)
				h++;
			// For multi-day spans, 7 or more hours from the two partial days add a day and d is
			// reduced by one. Example: 09:00 on day one to 10:00 on day two gives 8 hours, so d =
			// 1 + 1 - 1 = 1 and h = 1.
			if (d>0)
				d += h /7 -1;
			else
				d=h / 7;
			h %= 7;
			tb3.Text = Convert.ToString(d)+"天"+Convert.ToString(h)+"小时";
			// Decimal days are truncated to two places: 4 hours gives 4/7 = 0.5714, shown as 0.57.
			tb4.Text = Convert.ToString(d + Math.Truncate(h/7.0*100)/100);
		}

		protected System.Web.UI.WebControls.TextBox tb3;
		protected System.Web.UI.WebControls.Label Label2;
		protected System.Web.UI.WebControls.TextBox tb4;
		protected System.Web.UI.WebControls.TextBox tb5;
		protected System.Web.UI.WebControls.Button btn_sel_per;
		protected System.Web.UI.WebControls.Label Label3;
		protected System.Web.UI.WebControls.TextBox tb_dept;
		protected System.Web.UI.WebControls.Label Label4;
		protected System.Web.UI.WebControls.TextBox tb_per;
		protected System.Web.UI.WebControls.LinkButton LinkButton1;
		
	}
}
