/*
 * Request and response shapes for customer contacts. They cover dropdown items, and add and edit
 * requests in which edit extends add with the contact id and an optional sales rep. They also
 * cover a detail query, a detail row that places display names beside each id, and an
 * enable/disable toggle.
 */
namespace Ralrolix.TorsaNex.Dtos.ContactsDto
{
    /// <summary>
    /// 下拉列表
    /// </summary>
    public class GetDropDownListDataModel
    {
        /// <summary>
        /// This type has the same name as the dropdown item in the CustomerDto namespace, so a file
        /// importing both namespaces must qualify it.
        /// </summary>
        public decimal Id { get; set; }
        public string name { get; set; }
    }

    /// <summary>
    /// 新增联系人 请求参数
    /// </summary>
    public class AddContactsParamModel
    {
        public decimal idDivision { get; set; }
        public decimal idCustomer { get; set; }
        public string name { get; set; }
        public decimal deptTypeId { get; set; }
        public string deptDescribe { get; set; }
        public decimal positionType { get; set; }
        public string positionDescribe { get; set; }
        public string landline { get; set; }
        public string phone { get; set; }
        public string mail { get; set; }
    }

    /// <summary>
    /// 编辑联系人 请求参数
    /// </summary>
    public class UpdateContactsParamModel : AddContactsParamModel
    {
        /// <summary>
        /// The edit request adds this id on top of the add fields, and a missing id binds as 0.
        /// </summary>
        public decimal id { get; set; }
        /// <summary>
        /// 销售代表（管理员可改）
        /// </summary>
        public decimal? SalesRepresentativer { get; set; }
    }

    /// <summary>
    /// 联系人详情 请求参数
    /// </summary>
    public class ContactsDetailsParamModel
    {
        public decimal id { get; set; }
    }

    /// <summary>
    /// 联系人详情 返回数据
    /// </summary>
    public class ContactsDetailsDataModel
    {
        public decimal id { get; set; }
        public string sN { get; set; }
        public decimal idDivision { get; set; }
        public decimal idCustomer { get; set; }
        public string customername { get; set; }
        public string name { get; set; }
        public decimal deptTypeId { get; set; }
        public string deptTypename { get; set; }
        public string deptDescribe { get; set; }
        public decimal positionType { get; set; }
        public string positionname { get; set; }
        public string positionDescribe { get; set; }
        public string landline { get; set; }
        public string phone { get; set; }
        public string mail { get; set; }
        public string division { get; set; }
        /// <summary>
        /// This is non-nullable here, while the edit request's SalesRepresentativer is nullable, so
        /// the detail row holds 0 rather than null when no value is set.
        /// </summary>
        public decimal SalesRepresentativer { get; set; }
        public string SalesName { get; set; }
    }

    /// <summary>
    /// 启用/禁用联系人 请求参数
    /// </summary>
    public class UpdateStateParamModel
    {
        /// <summary>
        /// This type shares its name with the customer UpdateStateParamModel, which takes a list of
        /// ids instead of a single id.
        /// </summary>
        public decimal Id { get; set; }
        public bool state { get; set; }
    }
}
