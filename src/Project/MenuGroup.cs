/*
 * Keeps one shared registry of menu groups, each holding an id, a name and an optional
 * description, and compares groups by id alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AstraSW.Common;

namespace BuildingDesign.Project
{
	public class MenuGroup : NameDescription, IId<string>, IEquatable<IId<string>>
	{
		private MenuGroup(string id, string name, string description = null)
			: base(name, description)
		{
			_id = id;
		}

		private string _id;

		private static IList<MenuGroup> _allMenuGroups = new List<MenuGroup>();

		public static IEnumerable<MenuGroup> AllMenuGroups
		{
			get
			{
				return _allMenuGroups;
			}
		}

		public static void RegisterMenuGroup(string id, string name, string description = null)
		{
			// A second registration with an existing id is ignored, so the first name and
			// description stay.
			if (_allMenuGroups.Any(g => g.Id == id) == true)
			{
				return;
			}
			_allMenuGroups.Add(new MenuGroup(id, name, description));
		}

		public String Id
		{
			get { return _id; }
		}

		/// <summary>
		/// Any IId&lt;string&gt; with the same id counts as equal, whatever its type.
		/// </summary>
		public Boolean Equals(IId<String> other)
		{
			return other.Id == _id;
		}
	}
}
