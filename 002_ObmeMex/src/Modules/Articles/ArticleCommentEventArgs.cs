using System;

namespace ObmeMex.Modules.Articles
{
	/// <summary>
	/// Event arguments for ArticleCommentEventArgs.
	/// </summary>
	public class ArticleCommentEventArgs : EventArgs
	{
		/// <summary>
		/// Gets or sets the ArticleStatus.
		/// </summary>
		/// <value>The ArticleStatus.</value>
		public int Status { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="ArticleCommentEventArgs"/> class.
		/// </summary>
		/// <param name="status">The status.</param>
		public ArticleCommentEventArgs(int status)
		{
			// Status is whatever code the raiser passes. ArticleComment passes 1 after a comment
			// is saved.
			Status = status;
		}
	}
}
