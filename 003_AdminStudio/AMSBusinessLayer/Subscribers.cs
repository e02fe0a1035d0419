/*
 * Represents a global subscriber row that names one recipient through RoleID_, PersonID_ or
 * ExternalEmailID_. The computed properties and the project-based get-or-create helpers inspect
 * these columns in that order, while get_Subscriber picks the column from the type passed in. Each
 * lookup returns a subscriber only when exactly one row matches the recipient. The get-or-create
 * helpers insert a new subscriber whenever a lookup returns null, which is how ItemRole and
 * project email rows are mapped to subscribers.
 */
using System;
using System.Collections;

using AdminStudio.Data;
using AdminStudio.Data.RelationalObjects;

namespace AMSBusinessLayer
{
	#region Child class: Subscriber

	[ Serializable() ]
	public class Subscriber:_Subscribers
	{
        public Subscriber(DBProvider provider) : base(provider)
		{			
        }

		/// <summary>
		/// Starts from gstRole, so a row with all three recipient columns empty still reports
		/// gstRole. A person whose record has IsGroup set reports gstGroup.
		/// </summary>
		public GlobalSubscriberType SubscriberType
		{
			get
			{
				GlobalSubscriberType type = GlobalSubscriberType.gstRole;

				if(this.RoleID_ != null && this.RoleID_.Length > 0)
				{
					type = GlobalSubscriberType.gstRole;
				}
				else if(this.PersonID_ != null && this.PersonID_.Length > 0)
				{
					Person person = new Person(this.Provider, this.PersonID_);

					if (person != null)
					{
						if (person.IsGroup)
						{
							type = GlobalSubscriberType.gstGroup;
						}
						else
						{
							type = GlobalSubscriberType.gstPerson;
						}
					}
				}
				else if(this.ExternalEmailID_ != null && this.ExternalEmailID_.Length > 0)
				{
					type = GlobalSubscriberType.gstExternal;
				}

				return type;
			}
		}

		/// <summary>
		/// Returns the role name, the person's UserNameEx or the external email address. Each read
		/// performs a database lookup, and the result is empty when that lookup finds nothing.
		/// </summary>
		public string SubscriberNameText
		{
			get
			{
				string subText = string.Empty;

				if(this.RoleID_ != null && this.RoleID_.Length > 0)
				{
                    AdminStudio.Data.RelationalObjects.Roles role = AdminStudio.Data.RelationalObjects.Roles.get_Instance(this.Provider, this.RoleID_);

					if (role != null)
					{
						subText = role.RoleName;
					}
				}
				else if(this.PersonID_ != null && this.PersonID_.Length > 0)
				{
					Person person = new Person(this.Provider, this.PersonID_);

					if (person != null)
					{
						subText = person.UserNameEx;
					}
				}
				else if(this.ExternalEmailID_ != null && this.ExternalEmailID_.Length > 0)
				{
                    AdminStudio.Data.RelationalObjects.EmailRepository externalEmail = AdminStudio.Data.RelationalObjects.EmailRepository.get_Instance(this.Provider, this.ExternalEmailID_);
					if (externalEmail != null)
					{
						subText = externalEmail.ExternalEmailAddress;
					}
				}

				return subText;
			}
		}

		/// <summary>
		/// Subscribers that are external emails have no company and always yield an empty string.
		/// </summary>
		public string CompanyID
		{
			get
			{
				string companyID = string.Empty;

				if(this.RoleID_ != null && this.RoleID_.Length > 0)
				{
                    AdminStudio.Data.RelationalObjects.Roles role = AdminStudio.Data.RelationalObjects.Roles.get_Instance(this.Provider, this.RoleID_);

					if (role != null)
					{
						companyID = role.CompanyID;
					}
				}
				else if(this.PersonID_ != null && this.PersonID_.Length > 0)
				{
					Person person = new Person(this.Provider, this.PersonID_);

					if (person != null)
					{
						companyID = person.CompanyID;
					}
				}
				else if(this.ExternalEmailID_ != null && this.ExternalEmailID_.Length > 0)
				{
					companyID = string.Empty;
				}

				return companyID;
			}
		}

		/// <summary>
		/// Returns the raw id of the recipient column that decided the subscriber's type, or an
		/// empty string when no column is filled.
		/// </summary>
		public string EntityID
		{
			get
			{
				if(this.RoleID_ != null && this.RoleID_.Length > 0)
				{
					return this.RoleID_;
				}
				else if(this.PersonID_ != null && this.PersonID_.Length > 0)
				{
					return this.PersonID_;
				}
				else if(this.ExternalEmailID_ != null && this.ExternalEmailID_.Length > 0)
				{
					return this.ExternalEmailID_;
				}

				return string.Empty;
			}
		}

		public static Subscriber get_Instance(DBProvider provider, string subscriberID)
		{
            return RelationFactory.LoadOne(provider, typeof(Subscriber), subscriberID) as Subscriber;
		}

		public static Subscriber get_New(DBProvider provider)
		{
			return new Subscriber( provider );
		}

		/// <summary>
		/// Returns null both when no row matches and when several rows match. In either case the
		/// get-or-create helpers below insert another subscriber.
		/// </summary>
		public static Subscriber get_Instance_For_Role(DBProvider provider, string roleID)
		{
			Subscriber subscriberRec = null;
            IList list = RelationFactory.Load(provider, typeof(Subscriber), "RoleID_", roleID);

			if(list.Count == 1)
				subscriberRec = list[0] as Subscriber;

			return subscriberRec;
		}

		/// <summary>
		/// Same exactly-one-match rule, applied to PersonID_.
		/// </summary>
		public static Subscriber get_Instance_For_Person(DBProvider provider, string personID)
		{
			Subscriber subscriberRec = null;
            IList list = RelationFactory.Load(provider, typeof(Subscriber), "PersonID_", personID);

			if(list.Count == 1)
				subscriberRec = list[0] as Subscriber;

			return subscriberRec;
		}

		/// <summary>
		/// Same exactly-one-match rule, applied to ExternalEmailID_.
		/// </summary>
		public static Subscriber get_Instance_For_ExternalEmail(DBProvider provider, string externalEmailID)
		{
			Subscriber subscriberRec = null;
            IList list = RelationFactory.Load(provider, typeof(Subscriber), "ExternalEmailID_", externalEmailID);

			if(list.Count == 1)
				subscriberRec = list[0] as Subscriber;

			return subscriberRec;
		}

        /// <summary>
        /// Maps a project email row to its subscriber, creating and inserting one when the lookup
        /// returns null. Returns null when the project email has no recipient column filled.
        /// </summary>
        public static Subscriber GetSubscriberFromProject(DBProvider provider, AdminStudio.Data.RelationalObjects.ProjectEmails projectEmail)
        {
			Subscriber subscriberRec = null;

            if (projectEmail.RoleID_ != null && projectEmail.RoleID_.Length > 0)
            {
                subscriberRec = Subscriber.get_Instance_For_Role(provider, projectEmail.RoleID_);

                if (subscriberRec == null)
                {
                    subscriberRec = Subscriber.get_New(provider);
                    subscriberRec.RoleID_ = projectEmail.RoleID_;
                    subscriberRec.Insert();
                }
            }
            else if (projectEmail.PersonID_ != null && projectEmail.PersonID_.Length > 0)
            {
                subscriberRec = Subscriber.get_Instance_For_Person(provider, projectEmail.PersonID_);

                if (subscriberRec == null)
                {
                    subscriberRec = Subscriber.get_New(provider);
                    subscriberRec.PersonID_ = projectEmail.PersonID_;
                    subscriberRec.Insert();
                }
            }
            else if (projectEmail.ExternalEmailId != null && projectEmail.ExternalEmailId.Length > 0)
            {
                subscriberRec = Subscriber.get_Instance_For_ExternalEmail(provider, projectEmail.ExternalEmailId);

                if (subscriberRec == null)
                {
                    subscriberRec = Subscriber.get_New(provider);
                    subscriberRec.ExternalEmailID_ = projectEmail.ExternalEmailId;
                    subscriberRec.Insert();
                }
            }

			return subscriberRec;
		}

		/// <summary>
		/// gstPerson and gstGroup share the PersonID_ column. Any other enum value matches no case
		/// and returns null without inserting anything.
		/// </summary>
		public static Subscriber get_Subscriber(DBProvider provider, string entityID, GlobalSubscriberType subscriberType)
		{
			Subscriber subscriberRec = null;

			switch(subscriberType)
			{
				case GlobalSubscriberType.gstRole:
					subscriberRec = Subscriber.get_Instance_For_Role(provider, entityID);
					if(subscriberRec == null)
					{
						subscriberRec = Subscriber.get_New(provider);
						subscriberRec.RoleID_ = entityID;
						subscriberRec.Insert();
					}
					break;
				case GlobalSubscriberType.gstExternal:
					subscriberRec = Subscriber.get_Instance_For_ExternalEmail(provider, entityID);
					if(subscriberRec == null)
					{
						subscriberRec = Subscriber.get_New(provider);
						subscriberRec.ExternalEmailID_ = entityID;
						subscriberRec.Insert();
					}
					break;
				case GlobalSubscriberType.gstPerson:
				case GlobalSubscriberType.gstGroup:
					subscriberRec = Subscriber.get_Instance_For_Person(provider, entityID);
					if(subscriberRec == null)
					{
						subscriberRec = Subscriber.get_New(provider);
						subscriberRec.PersonID_ = entityID;
						subscriberRec.Insert();
					}
					break;
			}

			return subscriberRec;
		}

		/// <summary>
		/// Same get-or-create mapping for an ItemRole row. It checks RoleID first, whereas
		/// ItemRole.Delete gives PersonID_ precedence.
		/// </summary>
		public static Subscriber GetSubscriberFromProjectItem(DBProvider provider, AMSBusinessLayer.ItemRole projectItemEmail)
		{
            Subscriber subscriberRec = null;

			if(projectItemEmail.RoleID != null && projectItemEmail.RoleID.Length > 0)
			{
				subscriberRec = Subscriber.get_Instance_For_Role(provider, projectItemEmail.RoleID);

				if(subscriberRec == null)
				{
					subscriberRec = Subscriber.get_New(provider);
					subscriberRec.RoleID_ = projectItemEmail.RoleID;
                    subscriberRec.Insert();
				}
			}
			else if(projectItemEmail.PersonID_ != null && projectItemEmail.PersonID_.Length > 0)
			{
				subscriberRec = Subscriber.get_Instance_For_Person(provider, projectItemEmail.PersonID_);

				if(subscriberRec == null)
				{
					subscriberRec = Subscriber.get_New(provider);
					subscriberRec.PersonID_ = projectItemEmail.PersonID_;
                    subscriberRec.Insert();
				}
			}
			else if(projectItemEmail.ExternalEmailId != null && projectItemEmail.ExternalEmailId.Length > 0)
			{
				subscriberRec = Subscriber.get_Instance_For_ExternalEmail(provider, projectItemEmail.ExternalEmailId);

				if(subscriberRec == null)
				{
					subscriberRec = Subscriber.get_New(provider);
					subscriberRec.ExternalEmailID_ = projectItemEmail.ExternalEmailId;
                    subscriberRec.Insert();
				}
			}

			return subscriberRec;
		}
	}

	#endregion
}
