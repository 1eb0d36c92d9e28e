/*
 * Holds a link's display title and target URI.
 */
using System;

namespace DesktopClient.Agent.Library.ViewModels
{
	public class CustomLink
	{
		public string Title
		{
			get; set;
		}
		public Uri Uri
		{
			get; set;
		}
	}
}
