/*
 * Two POST endpoints change customer rows through the shared SQL context: one sets a status on a
 * list of ids, the other flags one customer rather than removing its row. Both log any exception's
 * message and return it as a plain string.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using HH.Dingtalk.Core;
using HH.Project.Dtos.世达;
using CustomerDto = Ralrolix.TorsaNex.Dtos.CustomerDto;
using Ralrolix.AppBase.Dtos.ResDtos;
using HH.Project.Utils.Log;

namespace Ralrolix.TorsaNex.WebApi
{
    public partial class CustomerController : ControllerBase
    {
        [HttpPost]
        [Route("UpdateState")]
        public object UpdateState(CustomerDto.UpdateStateParamModel param)
        {
            try
            {
                var db = AllCore.sqlContext;
                foreach (var item in param.idCustomerList)
                {
                    // Each id gets its own UPDATE of only the Status column. An empty list runs no
                    // query and still reports success.
                    db.Updateable<CUS_Customer>().SetColumns(it => new CUS_Customer()
                    {
                        Status = param.state
                    }).Where(it => it.Id == item).ExecuteCommand();
                }
                return ResultData.Success("修改成功");
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(e.Message, "修改联系人状态");
                return e.Message;
            }
        }

        [HttpPost]
        [Route("DeleteCustomer")]
        public object DeleteCustomer(CustomerDto.DeleteCustomerParamModel param)
        {
            try
            {
                var db = AllCore.sqlContext;
                var info = db.Queryable<CUS_Customer>().First(f => f.Id == param.id);
                // Deletion only sets the Ps flag and keeps the row. The whole loaded entity is
                // then written back.
                info.Ps = true;
                var num = db.Updateable(info).ExecuteCommand();
                // num is the affected row count, so zero means nothing was written.
                if (num > 0)
                {
                    return ResultData.Success("操作成功");
                }
                else
                {
                    return ResultData.Success("操作失败");
                }                
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(e.Message, "客户删除");
                return e.Message;
            }
        }
    }
}
