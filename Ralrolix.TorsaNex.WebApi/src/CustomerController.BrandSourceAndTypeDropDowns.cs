/*
 * Serves dropdown data for customer screens as POST actions, each returning Id/name pairs wrapped
 * by ResultData.Success. Four of the lists come from BA_SysEnType, read as a parent/child table:
 * the code finds a parent row by Name (and sometimes Describe), then returns the rows whose
 * IdParent equals that parent's Id, or null when no parent matches. Brand lists read SFA_Industry
 * only when the role found from BUid is named "AE", and the sharing and customer-type lists are
 * fixed in code. Every action catches exceptions, logs the message under its own label and returns
 * the bare message string instead of a ResultData.
 */
using Ralrolix.AppBase.Dtos.ResDtos;
using Ralrolix.AppBase.Filters;
using HH.Project.Dtos;
using HH.Project.Utils.Log;
using Ralrolix.TorsaNex.Dtos.CustomerDto;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Linq;
using System.Collections.Generic;
using SqlSugar;
using HH.Project.Dtos.世达;
using HH.Dingtalk.Core;

namespace Ralrolix.TorsaNex.WebApi
{
    public partial class CustomerController : ControllerBase
    {

        [HttpPost]
        [Route("ProductDemandListSearch")]
        public object ProductDemandListSearch(ProductDemandListSearchParam model)
        {
            try
            {
                SqlSugarScope db = AllCore.sqlContext;
                // Raises the command timeout on the context's Ado object to 3000 before the
                // queries that follow.
                db.Ado.CommandTimeOut = 3000;

                // Loads the whole BA_SysEnType table into memory, so the filters below run as LINQ
                // to Objects rather than as SQL.
                List<BA_SysEnType> BA_SysEnTypeList = db.Queryable<BA_SysEnType>().ToList();

                // The parent row must have both Name and Describe equal to "竞品类型"; with no match
                // the Id falls back to 0, which the next statement treats as not found.
                decimal typdId = BA_SysEnTypeList.ToList().Where(w => w.Name == "竞品类型" && w.Describe == "竞品类型").ToList().FirstOrDefault()?.Id ?? 0;

                // A blank SearchValue skips the WhereIF and returns every child of the parent;
                // otherwise only children whose Name contains SearchValue are kept, using
                // in-memory, case-sensitive string.Contains. Example: children named "A1" and "B2"
                // with SearchValue "A" yield one item, named "A1".
                var data = (typdId == 0 ? null : BA_SysEnTypeList.WhereIF(!string.IsNullOrWhiteSpace(model.SearchValue), w => w.Name.Contains(model.SearchValue)).Where(w => w.IdParent == typdId)
              .Select(s => new GetDropDownListDataModel
              {
                  Id = s.Id,
                  name = s.Name
              }).ToList());
                return ResultData.Success(data);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "产品需求(模糊搜索)");
                // On failure the caller gets the raw exception message as a string, a different
                // shape from the ResultData envelope returned on success.
                return ex.Message;
            }
        }
        [HttpPost]
        [Route("OperatingBrandList")]
        public object OperatingBrandList(getIdParamModel param)
        {
            try
            {
                SqlSugarScope db = AllCore.sqlContext;
                // Resolves the business unit name from the AC_SysRoles row whose Id is BUid; if no
                // row matches, an exception is raised here and handled by the catch below.
                var BUName = db.Queryable<AC_SysRoles>().First(f => f.Id == param.BUid).Name;
                List<GetDropDownListDataModel> industryBrand = new List<GetDropDownListDataModel>();
                // Only the "AE" unit gets brands; any other unit returns an empty list, not null,
                // unlike the BA_SysEnType lookups.
                if (BUName == "AE")
                {
                    // Keeps only active rows (State true) of the resolved unit, filtered in SQL;
                    // each row's ThirdClass becomes the display name.
                    industryBrand = db.Queryable<SFA_Industry>().Where(w => w.State == true && w.BUName == BUName)
                      .Select(s => new GetDropDownListDataModel
                      {
                          Id = s.Id,
                          name = s.ThirdClass
                      }).ToList();
                }


                return ResultData.Success(industryBrand);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "经营品牌");
                return ex.Message;
            }
        }

        [HttpPost]
        [Route("OperatingBrandListSearch")]
        public object OperatingBrandListSearch(GetIndustryListSearchParamModel param)
        {
            try
            {
                SqlSugarScope db = AllCore.sqlContext;
                var BUName = db.Queryable<AC_SysRoles>().First(f => f.Id == param.BUid).Name;
                List<GetDropDownListDataModel> industryBrand = new List<GetDropDownListDataModel>();
                if (BUName == "AE")
                {
                    // The search matches IndustryName, while the returned name is ThirdClass, so a
                    // hit can show text that does not contain the search term; a blank
                    // SearchValues gives the same result as OperatingBrandList.
                    industryBrand = db.Queryable<SFA_Industry>().Where(w => w.State == true && w.BUName == BUName).WhereIF(!string.IsNullOrWhiteSpace(param.SearchValues), w => w.IndustryName.Contains(param.SearchValues))
                      .Select(s => new GetDropDownListDataModel
                      {
                          Id = s.Id,
                          name = s.ThirdClass
                      }).ToList();
                }


                return ResultData.Success(industryBrand);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "经营品牌(模糊搜索)");
                return ex.Message;
            }
        }

        [HttpPost]
        [Route("GetSourceInfoList")]
        public object GetSourceInfoList()
        {
            try
            {
                SqlSugarScope db = AllCore.sqlContext;
                List<BA_SysEnType> BA_SysEnTypeList = db.Queryable<BA_SysEnType>().ToList();
                // The parent row is found by Name "信息来源" alone, with no Describe check; the lookup
                // runs twice, once for the null test and once for the Id, and 0 means no parent.
                decimal companyTypeId = BA_SysEnTypeList.ToList().Where(w => w.Name == "信息来源").ToList().FirstOrDefault() == null ? 0 : BA_SysEnTypeList.ToList().Where(w => w.Name == "信息来源").ToList().FirstOrDefault().Id;

               // Returns null when the parent is missing, while an existing parent with no
               // children gives an empty list.
               var data = (companyTypeId == 0 ? null : BA_SysEnTypeList.Where(w => w.IdParent == companyTypeId).Select(s => new GetDropDownListDataModel
                  {
                      Id = s.Id,
                      name = s.Name
                  }).ToList());
            

               
                      return ResultData.Success(data);
             
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "信息来源");
                return ex.Message;
            }
        }
        [HttpPost]
        [Route("GetTypeList")]
        public object GetTypeList(getIdParamModel param)
        {
            try
            {
                SqlSugarScope db = AllCore.sqlContext;
                List<GetDropDownListDataModel> typeList = new List<GetDropDownListDataModel>();
                List<BA_SysEnType> BA_SysEnTypeList = db.Queryable<BA_SysEnType>().ToList();
                // The unit name comes from GetBUName here, not from the inline AC_SysRoles query
                // used by the brand actions.
                var BUName = GetBUName(param.BUid);
                // HT, PPE and CWA share one parent row, and AUTO has its own; any other name keeps
                // the empty list created above.
                if (BUName == "HT" || BUName == "PPE" || BUName == "CWA")
                {
                    var companyTypeId = BA_SysEnTypeList.ToList().Where(w => w.Name == "分类HT/PPE/CWA").ToList().FirstOrDefault() == null ? 0 : BA_SysEnTypeList.ToList().Where(w => w.Name == "分类HT/PPE/CWA").ToList().FirstOrDefault().Id;
                    // Replaces the empty list with null if the parent row is absent, so callers
                    // can receive either shape.
                    typeList = (companyTypeId == 0 ? null : BA_SysEnTypeList.Where(w => w.IdParent == companyTypeId).Select(s => new GetDropDownListDataModel
                    {
                        Id = s.Id,
                        name = s.Name
                    }).ToList());
                }
                if (BUName == "AUTO")
                {
                    var companyTypeId = BA_SysEnTypeList.ToList().Where(w => w.Name == "分类AUTO").ToList().FirstOrDefault() == null ? 0 : BA_SysEnTypeList.ToList().Where(w => w.Name == "分类AUTO").ToList().FirstOrDefault().Id;

                    typeList = (companyTypeId == 0 ? null : BA_SysEnTypeList.Where(w => w.IdParent == companyTypeId).Select(s => new GetDropDownListDataModel
                    {
                        Id = s.Id,
                        name = s.Name
                    }).ToList());
                }


                return ResultData.Success(typeList);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "分类");
                return ex.Message;
            }
        }

        [HttpPost]
        [Route("GetSharingList")]
        public object GetSharingList()
        {
            try
            {
                List<GetDropDownListDataModel> sharingList = new List<GetDropDownListDataModel>();
                // Fixed options with Ids 1, 2 and 3; nothing is read from the database.
                sharingList.Add(new GetDropDownListDataModel
                {
                    Id = 1,
                    name = "共享A"
                });
                sharingList.Add(new GetDropDownListDataModel
                {
                    Id = 2,
                    name = "共享B",
                });
                sharingList.Add(new GetDropDownListDataModel
                {
                    Id = 3,
                    name = "共享C",
                });


                return ResultData.Success(sharingList);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "共享下拉");
                return ex.Message;
            }
        }
        [HttpPost]
        [Route("GetCustTypeList")]
        public object GetCustTypeList()
        {
            try
            {
                SqlSugarScope db = AllCore.sqlContext;

                List<GetDropDownListDataModel> custTypeList = new List<GetDropDownListDataModel>();
                // Id 1 stands for "新" and Id 0 for "老", so a client sending the choice back passes
                // 1 or 0.
                custTypeList.Add(new GetDropDownListDataModel
                {
                    Id = 1,
                    name = "新"
                });
                custTypeList.Add(new GetDropDownListDataModel
                {
                    Id = 0,
                    name = "老",
                });
               
                return ResultData.Success(custTypeList);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "客户类型");
                return ex.Message;
            }
        }
        [HttpPost]
        [Route("GetGoodsTypeList")]
        public object GetGoodsTypeList()
        {
            try
            {
                SqlSugarScope db = AllCore.sqlContext;
                
                // Same parent condition as ProductDemandListSearch, but this lookup runs in SQL
                // instead of over a table loaded into memory.
                decimal typdId = db.Queryable<BA_SysEnType>().Where(w => w.Name == "竞品类型" && w.Describe == "竞品类型").ToList().FirstOrDefault()?.Id ?? 0;
                // A second database query returns all children of the parent, with no search
                // filter.
                var data = (typdId == 0 ? null : db.Queryable<BA_SysEnType>().Where(w => w.IdParent == typdId)
                .Select(s => new GetDropDownListDataModel
                {
                    Id = s.Id,
                    name = s.Name
                }).ToList());

                return ResultData.Success(data);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "客户");
                return ex.Message;
            }
        }
    }
}
