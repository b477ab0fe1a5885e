namespace Dorvitec.BusinessInterface
{
    // The maker's business interfaces that the entities of LorsaTix.Base implement.
    // No caller uses an entity through them, so they declare no members.
    public interface IBillDetail { }
    public interface IBillDetail2 { }
    public interface IBillDetail3 { }
    public interface ICustomer { }
    public interface ICustomerVip { }
    public interface IGoods { }
    public interface IGoods2 { }
    public interface IGoodsBarcode { }
    public interface IGoodsColor { }
    public interface IRetailPayment { }
    public interface ISalesMan { }
    public interface ISalesPay { }
    public interface IShopSales { }
    public interface IState { }
    public interface IUser { }

    /// <summary>
    /// 发货单类型: 0 仓库发货, 1 仓库发店铺, 2 仓库出库, 3 店铺收货 (the codes DeliveryBusiness passes on).
    /// </summary>
    public enum DeliveryType
    {
        WarehouseSend = 0,
        WSShop = 1,
        WarehouseOut = 2,
        ShopReceive = 3
    }

    /// <summary>
    /// 店铺收货类型: the ShopTinType codes that ShopAcceptBusiness saves; 0 is a plain receipt.
    /// </summary>
    public enum ShopAcceptType
    {
        Profit = 1,
        Loss = 2,
        TransferIn = 3
    }
}
