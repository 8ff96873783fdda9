/*
 * Checks ODataHelper's two lookups through the lists they return: success is the string "true" or
 * "false", error_message carries the reason, and data holds the orders or details. A failed call
 * must leave data empty, which Assert.Empty needs to be non-null. The order tests pin which orders
 * fall in a ddMMyyyy date range, their order and their fields, and the details tests pin the item
 * fields, each returned as a string.
 */
using System.Linq;
using OMSDataHelper;
using Xunit;

// Both jobs through ODataHelper, against the SQL Server stand-in and the sample rows of stubs/
// (bash stubs/start.sh).
public class ODataHelperTests
{
    [Fact]
    public void Orders_OfCustomerInRange_GoldFirstThenDmd()
    {
        OrderList objList = ODataHelper.GetOMSOrder("GC1001", "01032026", "31032026");

        Assert.Equal("true", objList.success);
        Assert.Equal("", objList.error_message);
        // 503 (1 April) and DMD-7002 (28 February) lie outside the range; 502 is dated late on 31 March.
        Assert.Equal(new[] { "501", "502", "DMD-7001" }, objList.data.Select(o => o.order_id));
        Assert.Equal(new[] { "OMS GOLD", "OMS GOLD", "OMS DMD" }, objList.data.Select(o => o.source));
        // order_date comes back as dd-MM-yyyy, unlike the ddMMyyyy form the range is passed in.
        Assert.Equal(new[] { "05-03-2026", "31-03-2026", "12-03-2026" }, objList.data.Select(o => o.order_date));
        Order objGold = objList.data[0], objDmd = objList.data[2];
        Assert.Equal(new[] { "ADV-501", "Asha Rao", "Mumbai Central", "In Production" },
            new[] { objGold.advance_id, objGold.customer_name, objGold.store_location, objGold.current_status });
        Assert.Equal(new[] { "DADV-7001", "Asha Rao", "Mumbai Central", "Diamond Setting" },
            new[] { objDmd.advance_id, objDmd.customer_name, objDmd.store_location, objDmd.current_status });
        // A value with nothing behind it stays null here, while the details fields checked below
        // come back as "".
        Assert.Null(objList.data[1].advance_id);
    }

    [Fact]
    public void Orders_UnparseableDate_GivesInvalidDate()
    {
        // Day 32 and month 13 cannot parse as ddMMyyyy, so the call fails before any rows are
        // read.
        OrderList objList = ODataHelper.GetOMSOrder("GC1001", "32132026", "31032026");

        Assert.Equal("false", objList.success);
        Assert.Equal("Invalid Date", objList.error_message);
        Assert.Empty(objList.data);
    }

    [Fact]
    public void EmptyDateOrId_GivesDateMissing()
    {
        // An empty date and an empty order id both give the same "Date Missing" message.
        OrderList objOrders = ODataHelper.GetOMSOrder("GC1001", "", "31032026");
        OrderDetailsList objDetails = ODataHelper.GetOMSOrderDetails("");

        Assert.Equal(new[] { "false", "Date Missing" }, new[] { objOrders.success, objOrders.error_message });
        Assert.Empty(objOrders.data);
        Assert.Equal(new[] { "false", "Date Missing" }, new[] { objDetails.success, objDetails.error_message });
        Assert.Empty(objDetails.data);
    }

    [Fact]
    public void Details_GoldId_ItemsWithDesignUrlFromFirstImage()
    {
        OrderDetailsList objList = ODataHelper.GetOMSOrderDetails("501");

        Assert.Equal("true", objList.success);
        // Assert.Single fails unless exactly one details record comes back for the order id.
        OrderDetails objDetail = Assert.Single(objList.data);
        Assert.Equal("9800011111", objDetail.mobile_no);
        // These three fields are empty strings rather than null.
        Assert.Equal(new[] { "", "", "" }, new[] { objDetail.amount_paid, objDetail.billing_address, objDetail.currency });
        Assert.Equal(3, objDetail.order_items.Count);
        OrderItems objItem = objDetail.order_items[1];
        // item_weight keeps three decimal places ("8.250"), so the trailing zero must survive the
        // conversion to text.
        Assert.Equal(new[] { "12-04-2026", "2", "8.250", "Chain" },
            new[] { objItem.completion_date, objItem.quantity, objItem.item_weight, objItem.item_name });
        // OrderTypeId 1 takes the personalised template, any other the standard one; no images gives "".
        Assert.Equal(new[] {
                "https://images.example.com/personalized/pendant-front.jpg",
                "https://images.example.com/designs/chain-1.jpg",
                "" },
            objDetail.order_items.Select(i => i.design_url));
    }

    [Fact]
    public void Details_DmdId_GivesDmdItemsOnly()
    {
        OrderDetailsList objList = ODataHelper.GetOMSOrderDetails("DMD-7001");

        Assert.Equal("true", objList.success);
        OrderDetails objDetail = Assert.Single(objList.data);
        Assert.Equal("9800011111", objDetail.mobile_no);
        Assert.Equal(new[] { "Solitaire Ring", "Stud Earrings" }, objDetail.order_items.Select(i => i.item_name));
        OrderItems objItem = objDetail.order_items[0];
        Assert.Equal(new[] { "1", "5.125", "0.75", "https://images.example.com/dmd/solitaire.jpg" },
            new[] { objItem.quantity, objItem.item_weight, objItem.stone_weight, objItem.design_url });
        // The second DMD item has no stone weight, and it comes back as null rather than "".
        Assert.Null(objDetail.order_items[1].stone_weight);
    }
}
