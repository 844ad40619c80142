/*
 * Holds a titled block of report text that is built up piece by piece and rendered with a heading.
 * Text accumulates through Append and AppendLine or is replaced by SetText, and both renderers
 * emit a heading line followed by the text.
 */
using System;
using System.Text;

namespace EasyFeedback
{
	public class ReportSection
	{
		public int		SortOrder;
		private string	title;
		private StringBuilder sectionText;

		public ReportSection(string title, int sortOrder = 0)
		{
			this.title	 = title;
			this.SortOrder = sortOrder;

			this.sectionText = new StringBuilder();
		}

		/// <summary>
		/// SortOrder is not set here, so it stays zero.
		/// </summary>
		public ReportSection(string title, string text)
		{
			this.title		= title;
			this.sectionText= new StringBuilder(text);
		}

		public string Title
		{
			get { return this.title; }
		}

		public void Append(String text)
		{
			this.sectionText.Append(text);
		}

		public void AppendLine(String text)
		{
			this.sectionText.AppendLine(text);
		}

		public void SetText(String text)
		{
			// Replaces the builder, discarding all previously appended text.
			this.sectionText = new StringBuilder(text);
		}

		public override String ToString()
		{
			var sb = new StringBuilder();

			sb.AppendLine("### " + this.title);
			sb.AppendLine(this.sectionText.ToString());

			return sb.ToString();
		}

		/// <summary>
		/// Unlike ToString, this is virtual and prefixes the title with equals signs instead of a
		/// "### " heading.
		/// </summary>
		public virtual String ToStringCopy()
		{
			var sb = new StringBuilder();

			sb.AppendLine("========" + this.title);
			sb.AppendLine(this.sectionText.ToString());

			return sb.ToString();
		}
	}
}
