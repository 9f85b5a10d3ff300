/*
 * Base for menu screens. Subclasses must supply per-frame Update, OnGUI and the Back action, and
 * may override the Start and OnLeave hooks. By default the Back and sign-in controls are visible
 * and sign-in is not view-only.
 */
using YourBand.Shared;
using UnityEngine;
using Shared;
using BLL.ServiceAPI;
using BLL.ServiceData;
using Skywave.DataStructure;
using Skywave.Linq;

namespace BLL
{
	public abstract class MenuDescriptor
	{
		protected MenuDescriptor()
		{
		}

		public virtual void Start()
		{

		}
		public virtual void OnLeave()
		{

		}

		public abstract void Update();
		public abstract void OnGUI();
		public abstract void Back_Action();

		public virtual bool Back_Visible
		{
			get
			{
				return true;
			}
		}
		public virtual bool SignIn_Visible
		{
			get
			{
				return true;
			}
		}
		public virtual bool SignIn_ViewOnly
		{
			get
			{
				return false;
			}
		}
	}
}
