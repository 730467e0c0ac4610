using System;
using System.Drawing;
using Solvelin.Ace.Util;

namespace PelriRel.Ace.UI
{
	/// <summary>
	/// control attribute
	/// </summary>
	[AttributeUsage( AttributeTargets.Class )]
	public class MziControlAttribute : Attribute
	{
		private static readonly Image DefaultControlImage;

		static MziControlAttribute()
		{
			// Loaded once for the whole type and shared by every attribute that gives no image
			// location.
			DefaultControlImage = ImageLoader.Load( "PelriRel.Ace.UI.Resources.control.png;Mzi" );
		}

		/// <summary>
		/// Initializes a new instance of the MziControlAttribute class using the specified name
		/// </summary>
		/// <param name="name"></param>
		public MziControlAttribute( String name )
			: this( name, null, null )
		{
		}

		/// <summary>
		/// Initializes a new instance of the MziControlAttribute class using the specified values
		/// </summary>
		/// <param name="name"></param>
		public MziControlAttribute( String name, String description, String imageLocationString )
		{
			m_Name = name;
			if( String.IsNullOrEmpty( description ) )
			{
				m_Description = name;
			}
			else
			{
				m_Description = description;
			}

			if( String.IsNullOrEmpty( imageLocationString ) )
			{
				m_Image = DefaultControlImage;
			}
			else
			{
				m_Image = ImageLoader.Load( imageLocationString );
			}
		}
		/// <summary>
		/// Gets the name of the corresponding control type
		/// </summary>
		public String Name
		{
			get
			{
				return m_Name;
			}
		}

		/// <summary>
		/// Gets the image of the corresponding control type
		/// </summary>
		public Image Image
		{
			get
			{
				return m_Image;
			}
		}

		/// <summary>
		/// Gets the description of the corresponding control type
		/// </summary>
		public String Description
		{
			get
			{
				return m_Description;
			}
		}

		private string m_Name;
		private Image m_Image;
		private string m_Description;
	}
}
