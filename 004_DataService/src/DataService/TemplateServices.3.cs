namespace WFM.DataService
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Data;
  using System.Linq;
  using System.Web.Mvc;
  using AdminStudio.Data.RelationalObjects;
  using WFM.Data.Abstracts;
  using WFM.Data.ViewModels;
  using static WFM.Data.WFMEnums;
  using WFMEnums = WFM.Data.WFMEnums;

  #region Template service class methods.
  /// <summary>
  /// Represents  Template service .
  /// </summary>
  public partial class TemplateServices : LogicServiceBase<ITemplate>, ITemplate
  {

    #region Template Phase Methods

    /// <summary>
    /// Method to get the template object permissions
    /// </summary>
    /// <param name="objectId">Phase or step id</param>
    /// <param name="templateid">Workflowid</param>
    /// <param name="parentid">phase id whose permission has to be compared.</param>
    /// <returns>List<TemplateObjectPermission></returns>
    public IEnumerable<WFM.Data.ViewModels.TemplateObjectPermission> GetObjectPermissions(string objectId, string templateid, string parentid)
    {

      var companyWhere = string.Empty;
      var andquery = string.Empty;
      var isPhasePermission = false;

      if (this.CurrentUser.IsServicerCompanyUser)
      {
        if (AdminStudio.Global.Activation.Instance.IsAvailable(AdminStudio.Global.Activation.Feature.DataServicer)
             || AdminStudio.Global.Activation.Instance.IsAvailable(AdminStudio.Global.Activation.Feature.ReportingOnly))
        {

          companyWhere = string.Format("rls.SCompanyID = '{0}'", this.CurrentUser.CompanyId);
        }
        else
        {

          companyWhere = string.Format("rls.CompanyID = '{0}'", this.CurrentUser.CompanyId);
        }
      }
      else
      {

        companyWhere = string.Format("rls.CompanyID = '{0}'", this.CurrentUser.CompanyId);
      }



      andquery = string.Empty;

      if (templateid != parentid)
      {
        andquery = "SELECT  " +
                      "tmpl.ItemID as ItemId, " +
                      "cmp.CompanyID AS CompanyId,cmp.CompanyName AS CompanyName, " +
                      "rls.RoleID AS RoleId,rls.RoleName AS RoleName, " +
                      "tmpl.Permission  AS PermissionValue, " +
                      "tmpl.EventType as NotificationEvent," +
                      "subroles.SubCount as SubCount, " +
                      "0 as IsPersonPermission,TMPL.MajorMinorType MajorMinorType," +
                      "NULL AS PersonId " +
                      "FROM AMS_Roles as rls" +
                      "  INNER JOIN AMS_COMPANY cmp " +
                      " on cmp.CompanyID = rls.CompanyID " +
                      " and {2}" +
                      " INNER JOIN AMS_TEMPLATEROLE tmpl " +
                      "on tmpl.RoleID = rls.RoleID " +
                      "and " +
                      "tmpl.ItemID ='{1}' " +
                      "and tmpl.TemplateID ='{0}' " +
                      " LEFT JOIN " +
                      " (SELECT " +
                      " mjr.WFMajorItemID, " +
                      " mjr.TemplateID,tr1.roleid as RoleID,count(*) as SubCount" +
                      " FROM AMS_WFMinorItemTpl mnr " +
                      " INNER JOIN AMS_WFMajorItemTpl mjr on mjr.WFMajorItemID = mnr.WFMajorItemID " +
                      " INNER JOIN ams_templaterole tr1 on tr1.ItemID = mnr.WFMinorItemID " +
                      " INNER JOIN ams_templaterole tr2 on tr2.ItemID = mjr.WFMajorItemID " +
                      "WHERE tr1.RoleID = tr2.RoleID " +
                      " GROUP BY mjr.WFMajorItemID ,mjr.TemplateID,tr1.roleid " +
                      " ) as subroles on subroles.RoleID = rls.RoleID " +
                      " and tmpl.ItemID = subroles.WFMajorItemID and tmpl.TemplateID= subroles.TemplateId " +
                      "UNION ALL " +
                      "SELECT " +
                      " tmpl.ItemID as ItemId, " +
                      " cmp.CompanyID AS CompanyId,cmp.CompanyName AS CompanyName, " +
                      " rls.RoleID AS RoleId,rls.RoleName AS RoleName, " +
                      " tmpl.Permission  AS PermissionValue, " +
                      " tmpl.EventType as NotificationEvent,0 as SubCount,0 as IsPersonPermission,TMPL.MajorMinorType MajorMiniorType,NULL AS PersonId " +
                      " FROM AMS_Roles as rls" +
                      " INNER JOIN AMS_Company cmp " +
                      " on cmp.CompanyID = rls.CompanyID " +
                      "  and {2} " +
                      "AND rls.RoleID NOT IN " +
                      " (SELECT " +
                      " RoleID FROM ams_templaterole  " +
                      "where ItemID ='{1}' AND RoleID IS NOT NULL " +
                      " ) " +
                      " LEFT OUTER JOIN ams_templaterole tmpl on tmpl.RoleID = rls.RoleID and tmpl.ItemID ='{3}' " +
                      "UNION ALL " +
                      " SELECT " +
                      "  TMPL.PersonID_ ItemId, " +
                      " pr.PersonID AS CompanyId,'Add User/Group' AS CompanyName,tmpl.PersonID_ AS RoleId,pr.UserName  " +
                      " AS RoleName, " +
                      " tmpl.Permission  AS PermissionValue,tmpl.EventType as NotificationEvent,0 SubCount, " +
                      " 1 as IsPersonPermission, " +
                      " tmpl.MajorMinorType MajorMiniorType, " +
                      " TMPL.PersonID_ " +
                      " FROM AMS_TemplateRole tmpl " +
                      " inner join AMS_Person pr on pr.PersonID = tmpl.PersonID_  " +
                      "  and tmpl.TemplateID  = '{0}' AND tmpl.RoleID IS NULL AND tmpl.ItemID = '{3}'  " +
                      "  and tmpl.PersonID_ not in ( select tmpl1.PersonID_ as PersonId from AMS_TemplateRole tmpl1 " +
                      " inner join  AMS_TemplateRole tmpl2 on tmpl1.TemplateID = tmpl2.TemplateID and tmpl1.PersonID_ = tmpl2.PersonID_ and tmpl1.EventType != tmpl2.EventType  " +
                      "where tmpl1.TemplateID= '{0}' and tmpl2.TemplateID ='{0}' " +
                      " and tmpl1.ItemID = '{1}'  " +
                      " and tmpl1.PersonID_ = tmpl2.PersonID_ " +
                      " and tmpl2.ItemID = '{3}' " +
                      " and tmpl1.RoleID is null)" +
                      " UNION ALL  " +
                      "  SELECT  " +
                      "  TMPL.PersonID_ ItemId,  " +
                      "  pr.PersonID AS CompanyId,'Add User/Group' AS CompanyName,tmpl.PersonID_ AS RoleId,pr.UserName AS RoleName, " +
                      " tmpl.Permission " +
                      "     AS PermissionValue, " +
                      " tmpl.EventType as NotificationEvent,0 SubCount, " +
                      " 1 as IsPersonPermission, " +
                      " tmpl.MajorMinorType " +
                      "    MajorMiniorType, " +
                      "TMPL.PersonID_ " +
                      "    FROM AMS_TemplateRole tmpl " +
                      " INNER JOIN AMS_Person pr on pr.PersonID = tmpl.PersonID_ and tmpl.TemplateID  = '{0}'  " +
                      "  AND tmpl.RoleID IS NULL AND tmpl.ItemID = '{1}' and tmpl.PersonID_  in " +
                      " ( select tmpl1.PersonID_ as PersonId from AMS_TemplateRole tmpl1 inner join " +
                      " AMS_TemplateRole tmpl2 on tmpl1.TemplateID = tmpl2.TemplateID and tmpl1.PersonID_ = tmpl2.PersonID_ and tmpl1.EventType != tmpl2.EventType " +
                      " where tmpl1.TemplateID= '{0}' and tmpl2.TemplateID ='{0}' " +
                      " and tmpl1.ItemID = '{1}'  " +
                      " and tmpl1.PersonID_ = tmpl2.PersonID_ " +
                      " and tmpl2.ItemID = '{3}' " +
                      " and tmpl1.RoleID is null)" +
                      " order by RoleName,CompanyName";
      }
      else
      {
        isPhasePermission = true;
        andquery = "SELECT  " +
                    "tmpl.ItemID as ItemId, " +
                    "cmp.CompanyID AS CompanyId,cmp.CompanyName AS CompanyName, " +
                    "rls.RoleID AS RoleId,rls.RoleName AS RoleName, " +
                    "tmpl.Permission  AS PermissionValue, " +
                    "tmpl.EventType as NotificationEvent," +
                    "subroles.SubCount as SubCount, " +
                    "0 as IsPersonPermission,TMPL.MajorMinorType MajorMinorType," +
                    "NULL AS PersonId " +
                    "FROM AMS_Roles as rls" +
                    "  INNER JOIN AMS_COMPANY cmp " +
                    " on cmp.CompanyID = rls.CompanyID " +
                    " and {2}" +
                    " INNER JOIN AMS_TEMPLATEROLE tmpl " +
                    "on tmpl.RoleID = rls.RoleID " +
                    "and " +
                    "tmpl.ItemID ='{1}' " +
                    "and tmpl.TemplateID ='{0}' " +
                    " LEFT JOIN " +
                    " (SELECT " +
                    " mjr.WFMajorItemID, " +
                    " mjr.TemplateID,tr1.roleid as RoleID,count(*) as SubCount" +
                    " FROM AMS_WFMinorItemTpl mnr " +
                    " INNER JOIN AMS_WFMajorItemTpl mjr on mjr.WFMajorItemID = mnr.WFMajorItemID " +
                    " INNER JOIN ams_templaterole tr1 on tr1.ItemID = mnr.WFMinorItemID " +
                    " INNER JOIN ams_templaterole tr2 on tr2.ItemID = mjr.WFMajorItemID " +
                    "WHERE tr1.RoleID = tr2.RoleID " +
                    " GROUP BY mjr.WFMajorItemID ,mjr.TemplateID,tr1.roleid " +
                    " ) as subroles on subroles.RoleID = rls.RoleID " +
                    " and tmpl.ItemID = subroles.WFMajorItemID and tmpl.TemplateID= subroles.TemplateId " +
                    "UNION ALL " +
                    "SELECT " +
                    " tmpl.ItemID as ItemId, " +
                    " cmp.CompanyID AS CompanyId,cmp.CompanyName AS CompanyName, " +
                    " rls.RoleID AS RoleId,rls.RoleName AS RoleName, " +
                    " tmpl.Permission  AS PermissionValue, " +
                    " tmpl.EventType as NotificationEvent,0 as SubCount,0 as IsPersonPermission,TMPL.MajorMinorType MajorMiniorType,NULL AS PersonId " +
                    " FROM AMS_Roles as rls" +
                    " INNER JOIN AMS_Company cmp " +
                    " on cmp.CompanyID = rls.CompanyID " +
                    "  and {2} " +
                    "AND rls.RoleID NOT IN " +
                    " (SELECT " +
                    " RoleID FROM ams_templaterole  " +
                    "where ItemID ='{1}' AND RoleID IS NOT NULL " +
                    " ) " +
                    " LEFT OUTER JOIN ams_templaterole tmpl on tmpl.RoleID = rls.RoleID and tmpl.ItemID ='{3}' " +
                    " UNION ALL  " +
                    "   SELECT allrls.PersonID_ ItemId, allrls.PersonID_ AS CompanyId,'Add User/Group' AS CompanyName, allrls.PersonID_ AS RoleId, " +
                     " allrls.UserName AS RoleName,  'W' as PermissionValue,allrls.EventType as NotificationEvent,0 SubCount,  1 as IsPersonPermission,  2 as MajorMiniorType, allrls.PersonID_ " +
                    " from (select  tr.PersonID_, pr.UserName,tr.EventType from AMS_TemplateRole tr" +
                    " inner join AMS_Person pr on pr.PersonID = tr.PersonID_ and tr.TemplateID = '{0}' and ItemID = '{1}' and tr.PersonID_ is not null" +
                    " group by PersonID_, pr.UserName,tr.EventType) allrls" +
                    " where allrls.PersonID_ is not null " +
                    " order by RoleName,CompanyName";
      }

      var query = string.Empty;

      query = string.Format(andquery, EscapeSqlValue(templateid), EscapeSqlValue(objectId), companyWhere, EscapeSqlValue(parentid));
      var result = this.GetGridResults<WFM.Data.ViewModels.TemplateObjectPermission>(query);

      if (isPhasePermission)
      {
        var phaseRoles = GetOverRiddenRolesforPhase(objectId);
        result = GetPhaseRoles(result, phaseRoles);
      }

      return result;

    }

    private IEnumerable<TemplateObjectPermission> GetPhaseRoles(IEnumerable<TemplateObjectPermission> phaseRoles, IEnumerable<SelectListItem> chieldRoles)
    {
      foreach (var roleItme in chieldRoles)
      {
        var hasrole = phaseRoles.Where(m => m.RoleId.Equals(roleItme.Value)).FirstOrDefault();
        if (hasrole != null)
        {
          phaseRoles.Where(m => m.RoleId.Equals(roleItme.Value)).FirstOrDefault().SubCount = int.Parse(roleItme.Text);
        }
      }

      return phaseRoles;
    }


    /// <summary>
    /// Method to get data dictionary details.
    /// </summary>
    /// <param name="objectId">Phase or step id</param>
    /// <param name="templateid">Workflowid</param>
    /// <param name="parentid">phase id whose permission has to be compared.</param>
    ///  <param name="companyId">company in which users needs to search.</param>
    /// <returns>List<TemplateObjectPermission></returns>
    private IEnumerable<TemplateObjectPermission> GetObjectDataPermissions(string objectId, string templateid, string parentid, string companyId)
    {

      var companyWhere = string.Empty;
      if (this.CurrentUser.IsServicerCompanyUser)
      {
        if (AdminStudio.Global.Activation.Instance.IsAvailable(AdminStudio.Global.Activation.Feature.DataServicer)
              || AdminStudio.Global.Activation.Instance.IsAvailable(AdminStudio.Global.Activation.Feature.ReportingOnly))
        {

          companyWhere = string.Format("rls.SCompanyID = '{0}'", this.CurrentUser.CompanyId);
        }
        else
        {

          companyWhere = string.Format("rls.CompanyID = '{0}'", this.CurrentUser.CompanyId);
        }
      }
      else
      {

        companyWhere = string.Format("rls.CompanyID = '{0}'", this.CurrentUser.CompanyId);
      }

      string query = "SELECT  " +
                    "tmpl.ItemID as ItemId, " +
                    "cmp.CompanyID AS CompanyId,cmp.CompanyName AS CompanyName, " +
                    "rls.RoleID AS RoleId,rls.RoleName AS RoleName, " +
                    "tmpl.Permission  AS PermissionValue, " +
                    "tmpl.EventType as NotificationEvent," +
                    "subroles.SubCount " +
                    "FROM AMS_Roles as rls" +
                    "  INNER JOIN AMS_Company cmp " +
                    " on cmp.CompanyID = rls.CompanyID " +
                    "  and {2} " +
                    "inner join ams_templaterole tmpl " +
                    "on tmpl.RoleID = rls.RoleID " +
                    "and " +
                    "tmpl.ItemID ='{1}' " +
                    "   and tmpl.TemplateID ='{0}' " +
                    "left join " +
                    " ( select mjr.DataMajorItemID,tr1.templateid, tr1.roleid as RoleID,count(*) as SubCount" +
                    "  from AMS_DataMinorItemTpl mnr " +
                    "  inner join AMS_DataMajorItemTpl mjr on mjr.DataMajorItemID = mnr.DataMajorItemID" +
                    "  join ams_templaterole tr1 on tr1.ItemID = mnr.DataMinorItemID" +
                    "  inner join ams_templaterole tr2 on tr2.ItemID = mjr.DataMajorItemID" +
                    "  where tr1.RoleID = tr2.RoleID" +
                    "  Group by mjr.DataMajorItemID ,tr1.templateid,tr1.roleid      " +
                    "  ) " +
                    "as subroles on subroles.RoleID = rls.RoleID " +
                    "and tmpl.ItemID = subroles.DataMajorItemID and tmpl.TemplateID = subroles.TemplateID " +
                    " UNION all " +
                    "    SELECT  " +
                    "tmpl.ItemID as ItemId, " +
                    "cmp.CompanyID AS CompanyId,cmp.CompanyName AS CompanyName, " +
                    "rls.RoleID AS RoleId,rls.RoleName AS RoleName, " +
                    "tmpl.Permission  AS PermissionValue, " +
                    "tmpl.EventType as NotificationEvent,0 as SubCount" +
                    "    FROM AMS_Roles as rls" +
                    "    INNER JOIN AMS_Company cmp " +
                    " on cmp.CompanyID = rls.CompanyID " +
                    "  and {2} " +
                    "and " +
                    "  rls.RoleID not in (select  RoleID from ams_templaterole  where ItemID ='{1}' and RoleID is not null)" +
                    "    left outer join ams_templaterole tmpl on tmpl.RoleID = rls.RoleID and " +
                    "tmpl.ItemID ='{3}' " +
                    "    and tmpl.TemplateID ='{0}' ORDER BY  " +
                    " cmp.CompanyName, " +
                    "rls.RoleName ";

      query = string.Format(query, EscapeSqlValue(templateid), EscapeSqlValue(objectId), companyWhere, EscapeSqlValue(parentid));

      var result = this.GetGridResults<WFM.Data.ViewModels.TemplateObjectPermission>(query);
      return result;

    }
    #endregion
    #region Template Work flow methodss

    /// <summary>
    /// Method to get the cooditioned phase options. 
    /// </summary>
    /// <param name="conditionId">Condtion ID</param>
    /// <param name="branchOptions">Possible Phases to conditions will bring to from this Phase</param>
    /// <returns></returns>
    private IEnumerable<WFMConditionOptions> GetCoditionPhaseOptions(string conditionId, IEnumerable<SelectListItem> branchOptions, string majorItemId)
    {
      var conditionBrachOptions = new List<WFMConditionOptions>();
      var options = ConditionOption.get_All_In_Condition(this.dbProvider, conditionId);
      var conditions = this.GetPhaseConditionBranchs(majorItemId);
      foreach (ConditionOption Coption in options)
      {
        var Option = new WFMConditionOptions();
        Option.OptionValue = Coption.OptionContent;
        Option.OptionID = Coption.ConditionID;
        Option.BranchToList = branchOptions.ToList();

        var emptyValue = WFMEnums.EmptyKey.Value;

        if (conditions.Any())
        {
          var sCondition = conditions.Where<SelectListItem>(m => m.Value.Equals(Option.OptionValue)).FirstOrDefault<SelectListItem>();
          if (sCondition != null)
          {

            string link = GetLinkedPhase(sCondition.Text);
            Option.OptionID = link;
          }
          else
          {
            Option.OptionID = emptyValue;
          }
        }
        else
        {
          Option.OptionID = emptyValue;
        }

        conditionBrachOptions.Add(Option);
      }

      return conditionBrachOptions;
    }

    /// <summary>
    /// Gets phases in the workflow except mentioned phase. 
    /// </summary>
    /// <param name="TemplateId">Workflow id</param>
    /// <param name="MajorItemId">Phase to be excluded</param>
    /// <returns>Dropdownlist</returns>
    private IEnumerable<SelectListItem> GetMajorItemTobRanch(string TemplateId, string MajorItemId)
    {
      string strBrachs = string.Empty;
      strBrachs = string.Format(SqlBranchPhase, EscapeSqlValue(TemplateId), EscapeSqlValue(MajorItemId));
      var branchList = this.GetGridResults<SelectListItem>(strBrachs).ToList();
      branchList.Insert(0, WFMEnums.EmptyKey);
      return branchList;
    }

    /// <summary>
    /// Prepares the template phase model using Database values.
    /// </summary>
    /// <param name="phaseItem"></param>
    /// <returns></returns>
    private TemplatePhase GetPhaseItem(WFMajorItemTpl phaseItem)
    {
      var model = new TemplatePhase();
      model.WFMajorItemID = phaseItem.WFMajorItemID;
      model.TemplateID = phaseItem.TemplateID;
      model.WFMajorItemName = phaseItem.WFMajorItemName;
      model.WFMajorItemType = (WFMajorItemType)Enum.ToObject(typeof(WFMajorItemType), phaseItem.WFMajorItemType);
      model.WFMinorCnt = phaseItem.WFMinorCnt;
      model.SortOrder = phaseItem.SortOrder;
      model.ASWorkflowID = phaseItem.ASWorkflowID;
      model.PreviousItemID = phaseItem.PreviousItemID;
      model.NextItemID = phaseItem.NextItemID;

      if (phaseItem.nLinkToBranch == 1)
      {
        model.NextItemID = GetLinkedPhase(phaseItem.NextItemID);
      }
      else if (!string.IsNullOrEmpty(phaseItem.NextItemID))
      {
        model.NextItemID = GetLinkedPhase(phaseItem.NextItemID);
      }
      model.nLinkToBranch = phaseItem.nLinkToBranch;
      model.nLinkToMerge = phaseItem.nLinkToMerge;
      return model;
    }

    /// <summary>
    /// Gets linked phase id. 
    /// </summary>
    /// <param name="nextitemid">Linked next id</param>
    /// <returns>Phaseitem ID</returns>
    private string GetLinkedPhase(string nextitemid)
    {
      var nextMajorItemId = string.Empty;
      string NextPhaseFormat = string.Format("select WFMajorItemID as Value,WFMajorItemType as Text from AMS_WFMAJORITEMTPL where WFMajorItemID = '{0}'", EscapeSqlValue(nextitemid));
      var phase = GetGridResultsObject<SelectListItem>(NextPhaseFormat);
      if (phase != null && !string.IsNullOrEmpty(phase.Text))
      {
        if ((int.Parse(phase.Text)) <= 1000)
        {
          nextMajorItemId = phase.Value.ToString();
        }
        else
        {
          NextPhaseFormat = string.Format("SELECT WFMajorItemID as Value,wfmajorItemType as Text FROM AMS_WFMajorItemTpl WHERE WFMajorItemID in (SELECT top 1 NextItemID FROM AMS_WFMajorItemTpl WHERE WFMajorItemID ='{0}')", EscapeSqlValue(nextitemid));
          phase = GetGridResultsObject<SelectListItem>(NextPhaseFormat);
          nextMajorItemId = phase.Value.ToString();
        }
      }

      return nextMajorItemId;
    }

    private IEnumerable<SelectListItem> GetDataMajorItemsList(string templateid)
    {
      string getDataMajorItems = string.Empty;
      getDataMajorItems = string.Format(sqldataMjorItems, EscapeSqlValue(templateid));
      return this.GetGridResults<SelectListItem>(getDataMajorItems);
    }

    /// <summary>
    /// Gets Condition to List.
    /// </summary>
    /// <param name="TemplateId">Workflow id</param>
    /// <param name="dataElementId">data element id</param>
    /// <returns></returns>
    private IEnumerable<SelectListItem> GetTemplateCondition(string TemplateId, string dataElementId)
    {
      var getTemplateConditionFormat = string.Format(slqTemplateCondition, EscapeSqlValue(TemplateId));
      if (!string.IsNullOrEmpty(dataElementId))
      {
        getTemplateConditionFormat = getTemplateConditionFormat + " AND MinorItemID !='{0}'";
        getTemplateConditionFormat = string.Format(getTemplateConditionFormat, EscapeSqlValue(dataElementId));
      }

      getTemplateConditionFormat = getTemplateConditionFormat + " order by ItemName asc";
      var conditionList = this.GetGridResults<SelectListItem>(getTemplateConditionFormat).ToList();
      conditionList.Insert(0, WFMEnums.EmptyKey);
      return conditionList;
    }

    private IList GetTemplateConditionOptions(string conditionId)
    {
      return ConditionOption.get_All_In_Condition(this.dbProvider, conditionId);
    }


    /// <summary>
    /// Prepares the template Step model using Database values.
    /// </summary>
    /// <param name="PhaseItem"></param>
    /// <returns></returns>
    private WFM.Data.ViewModels.TemplateStep GetStepItem(WFMinorItemTpl PhaseItem)
    {
      var model = new WFM.Data.ViewModels.TemplateStep();
      model.WFMinorItemID = PhaseItem.WFMinorItemID;
      model.WFMajorItemID = PhaseItem.WFMajorItemID;
      model.WFMinorItemDesc = PhaseItem.WFMinorItemDesc;
      model.WFMinorItemType = PhaseItem.WFMinorItemType;
      ((StepDetails)model).StepType = (WFMinorStepType)model.WFMinorItemType;
      ((StepDetails)model).PopupFileNameURL = PhaseItem.PopupFileNameURL;
      ((StepDetails)model).CustomSiteUrl = PhaseItem.PopupFileNameURL;
      model.PopupWindowHeight = PhaseItem.PopupWindowHeight;
      model.PopupWindowWidth = PhaseItem.PopupWindowWidth;
      model.Required = PhaseItem.Required;
      model.SortOrder = PhaseItem.SortOrder;
      model.TimeSpentIncrement = PhaseItem.TimeSpentIncrement;
      model.SendNoticeSC = PhaseItem.SendNoticeSC;
      model.SendNoticeCustomer = PhaseItem.SendNoticeCustomer;
      ((StepDetails)model).WFDataMajorItemId = PhaseItem.WFDataMajorItem;
      model.TrackforWFSLA = PhaseItem.TrackSLA;
      model.TrackStepSLA = PhaseItem.TrackStepSLA;
      model.DuePeriod = PhaseItem.DuePeriod;
      model.RiskPeriod = PhaseItem.RiskPeriod;
      model.EmailStepInitialized = PhaseItem.EmailStepComplete;
      model.EmailTemplateIdInitialized = PhaseItem.EmailTemplateIdStepComplete;
      model.EmailRollback = PhaseItem.EmailRollback;
      model.EmailTemplateIdRollback = PhaseItem.EmailTemplateIdRollback;
      model.EmailEdit = PhaseItem.EmailEdit;
      model.EmailTemplateIdEdit = PhaseItem.EmailTemplateIdEdit;
      model.EmailStepCompleted = PhaseItem.EmailStepCompleted;
      model.EmailTemplateIdStepCompleted = PhaseItem.EmailTemplateIdStepCompleted;
      model.PreviousItemID = PhaseItem.PreviousItemID;
      model.NextItemID = PhaseItem.NextItemID;
      ((StepDetails)model).ConditionItemID = PhaseItem.ConditionItemID;
      ((StepDetails)model).ConditionSelectionValue = PhaseItem.SelectionValue;
      ((StepDetails)model).ConditionStatus = PhaseItem.ConditionStatus;
      model.SelectionText = PhaseItem.SelectionValue;
      model.LimitToAssingedUsers = PhaseItem.LimitToAssingedUsers;
      model.PreferredRoleToNotify = PhaseItem.PreferredRoleToNotify;

      if (!string.IsNullOrEmpty(PhaseItem.WFDataMajorItem) && PhaseItem.WFDataMajorItem != Guid.Empty.ToString())
      {
        ((StepDetails)model).CollectDGForStep = 1;
      }
      else
      {
        ((StepDetails)model).CollectDGForStep = 0;
      }

      return model;
    }


    private WFMajorInfo GetTemplateInfor(TemplatePhase templatePhase)
    {
      var sysetnCompanyId = new AMSWebApplication.TemplateItemInfo();
      var sysWFMajorInfo = WFMajorItemTpl.get_Instance(this.dbProvider, templatePhase.WFMajorItemID);

      var model = new WFMajorInfo();
      var thisTemplate = Template.get_Instance(this.dbProvider, templatePhase.TemplateID);
      model.strNextItemID = this.dbProvider.GetZeroGuid().ToString();
      model.strPreviousItemID = this.dbProvider.GetZeroGuid().ToString();
      model.strItemID = templatePhase.WFMajorItemID;
      model.strTemplateID = templatePhase.TemplateID;
      model.strTemplateName = thisTemplate.TemplateName;
      model.strTemplateFileURL = thisTemplate.TemplateFilePathURL;
      model.strItemName = templatePhase.WFMajorItemName;
      model.nItemType = (int)templatePhase.WFMajorItemType;
      model.nSortOrder = templatePhase.SortOrder;
      model.nAsWorkflowID = templatePhase.ASWorkflowID;
      model.nAppCount = thisTemplate.ApplicationCount;
      model.strConditionID = string.Empty;
      if (templatePhase.nLinkToBranch == 1 && templatePhase.Conditions.Any())
      {
        model.strConditionID = templatePhase.PhaseConditionId;
        model.nConditionStatus = 1;
      }

      model.strPreviousItemID = sysWFMajorInfo.PreviousItemID;
      model.strNextItemID = sysWFMajorInfo.NextItemID;
      model.nLinkToBranch = sysWFMajorInfo.nLinkToBranch;
      model.nLinkToMerge = sysWFMajorInfo.nLinkToMerge;

      model.strPrevItemTypeForAddNew = "None";
      model.strPrevItemIDForAddNew = this.dbProvider.GetZeroGuid().ToString();
      return model;
    }

    /// <summary>
    /// Gets Phase item type.
    /// </summary>
    /// <param name="majorItemId">phase item id.</param>
    /// <returns>int</returns>
    private int GetMajorItemType(string majorItemId)
    {
      var query = string.Format(sqlMajotItemType, EscapeSqlValue(majorItemId));
      return int.Parse(this.dbProvider.ExecuteScalar(CommandType.Text, query).ToString());
    }

    private string GetSystemCompanyId()
    {
      var sCompanyId = this.dbProvider.ExecuteScalar(CommandType.Text, sqlsuamsCompanyId).ToString();
      return sCompanyId;
    }

    private void SetPropertiesForBranching(WFMajorItemTpl currentMajor, WFMajorInfo wfMajorInfoForBranching, string conditionID, string conditionValue)
    {
      int type = 0;
      if (1 == currentMajor.nLinkToBranch)
      {
        wfMajorInfoForBranching.strPrevItemIDForAddNew = currentMajor.NextItemID;
        WFMajorItemTpl nextItemIn = WFMajorItemTpl.get_Instance(this.dbProvider, currentMajor.NextItemID);
        if (nextItemIn != null)
        {
          type = nextItemIn.WFMajorItemType;
          wfMajorInfoForBranching.strPrevItemNameForAddNew = nextItemIn.WFMajorItemName;
        }
        else
        {
          type = 0;
          wfMajorInfoForBranching.strPrevItemNameForAddNew = "&nbsp;";
        }
      }
      else
      {
        wfMajorInfoForBranching.strPrevItemIDForAddNew = currentMajor.WFMajorItemID;
        type = currentMajor.WFMajorItemType;
        wfMajorInfoForBranching.strPrevItemNameForAddNew = currentMajor.WFMajorItemName;
      }

      if (wfMajorInfoForBranching.strPrevItemIDForAddNew != string.Empty)
      {
        if (type == (int)WFMajorItemType.Branch)
        {
          wfMajorInfoForBranching.strPrevItemTypeForAddNew = "Branch";

          var ht1 = new System.Collections.Hashtable();
          ht1.Add("WFMajorItemID", wfMajorInfoForBranching.strPrevItemIDForAddNew);
          ht1.Add("ConditionItemID", conditionID);
          ht1.Add("WFMinorItemDesc", conditionValue);
          var wfMinorItems = WFMinorItemTpl.get_All_By_Filter(this.dbProvider, ht1);
          if (wfMinorItems != null && wfMinorItems.Count > 0)
          {
            WFMinorItemTpl conditionValuesItem = (WFMinorItemTpl)wfMinorItems[0];
            wfMajorInfoForBranching.strPrevItemIDForAddNew = conditionValuesItem.WFMinorItemID;
          }
        }
        else
        {
          wfMajorInfoForBranching.strPrevItemTypeForAddNew = "Regular";
        }
      }
      else
      {
        wfMajorInfoForBranching.strPrevItemTypeForAddNew = "None";
        wfMajorInfoForBranching.strPrevItemIDForAddNew = this.dbProvider.GetZeroGuid().ToString();
      }
    }

    protected string GetValueFromFormKeys(string clientID)
    {
      return string.Empty;
    }

    private DataElimentValidation GetDataElementValidationDetails(string validationId)
    {
      string dataElementValidationQueryFormat = string.Empty;
      dataElementValidationQueryFormat = string.Format(sqlDataElementValidation, EscapeSqlValue(validationId));
      return this.GetGridResults<DataElimentValidation>(dataElementValidationQueryFormat).FirstOrDefault();
    }

    /// <summary>
    /// Doubles single quotes so a value can sit inside a quoted SQL literal.
    /// </summary>
    /// <param name="value">Value to escape.</param>
    /// <returns>Escaped value.</returns>
    private static string EscapeSqlValue(string value)
    {
      return value == null ? null : value.Replace("'", "''");
    }
    #endregion
    #region OPENAPI
    public IEnumerable<WFM.Data.ViewModels.AsApiParameters> GetMethodParams(string methodId, string WFMinorItemID)
    {
      var getParameters = string.Format("select me.ParameterId,me.ParameterName,params.ParamValue ParameterValue, me.ParameterIndex, me.WebAPIId WebApiId, params.parameterType ParameterType, MultivalueReference,mt.WebAPIUrl as ApiUrl ,me.ParameterDescription as  ParameterDescription ,dm.DataType  as DataType from AMS_AsIntegrationMethodParams me inner join  AMS_AsIntegrationMethods mt on mt.WebAPIId = me.WebAPIId " +
          " left outer join AMS_ASINTEGRATIONMETHOD_DATAITEM_PARAMS params " +
          " on mt.WebAPIId = params.WebAPIId and me.ParameterIndex = params.ParameterIndex " +
          " and params.parameterType=1 and params.WFMinorItemID = '{1}' left outer join AMS_DataMinorItemTpl dm on dm.DataMinorItemID = params.ParamValue  " +
          "where mt.WebAPIId = '{0}' ", EscapeSqlValue(methodId), EscapeSqlValue(WFMinorItemID));
      return this.GetGridResults<WFM.Data.ViewModels.AsApiParameters>(getParameters);
    }
    #endregion


  }
  #endregion
}
