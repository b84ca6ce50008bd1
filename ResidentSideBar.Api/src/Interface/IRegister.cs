/*
 * Adds a resident-bar item from a CreateRegisterMode and removes one by id.
 */
namespace ResidentSideBar.Api.Interface
{
    //创建常驻栏item，创建前可前端修改
    public interface IRegister
    {
        void CreateRegisterItem(CreateRegisterMode createRegisterMode);
        void DestroyRegisterItem(string id);
    }
}
