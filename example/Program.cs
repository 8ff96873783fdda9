using System;
using System.Text.Json;
using OMSDataHelper;

// The library's example: calls ODataHelper with the settings of App.config and prints the result as JSON.
//   orders GLOBALCUSTOMERID FROM TO   (dates ddMMyyyy)
//   details ORDERID
var objJson = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };
if (args.Length == 4 && args[0] == "orders")
    Console.WriteLine(JsonSerializer.Serialize(ODataHelper.GetOMSOrder(args[1], args[2], args[3]), objJson));
else if (args.Length == 2 && args[0] == "details")
    Console.WriteLine(JsonSerializer.Serialize(ODataHelper.GetOMSOrderDetails(args[1]), objJson));
else
{
    Console.Error.WriteLine("usage: orders GLOBALCUSTOMERID FROM TO (dates ddMMyyyy) | details ORDERID");
    return 1;
}
return 0;
