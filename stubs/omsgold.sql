-- OMS Gold, as the SQL Server stand-in serves it: the tables its two procedures read, the procedures
-- as PostgreSQL functions, and a few sample rows. Loaded anew by stubs/start.sh.
DROP FUNCTION IF EXISTS spGetOrderDetailsFromGlobalCustomerId(text, timestamp, timestamp);
DROP FUNCTION IF EXISTS spGetOrderDetailsFromOrderId_MobApp(text);
DROP TABLE IF EXISTS OrderItem, OrderDetail, Customer;

CREATE TABLE Customer (CustomerId int PRIMARY KEY, GlobalCustomerId text, CustomerName text, CustomerMobile text);
CREATE TABLE OrderDetail (OrderDetailId int PRIMARY KEY, CustomerId int REFERENCES Customer, OrderDate timestamp,
    OrganizationName text, AdvanceId text, CustomerStatus text);
CREATE TABLE OrderItem (OrderItemId int PRIMARY KEY, OrderDetailId int REFERENCES OrderDetail, ExpectedDate timestamp,
    Quantity int, Weight numeric(10, 3), SubTypeName text, OrderTypeId int, Images text);

-- A customer's orders dated from DateFrom to DateTo, whole days.
CREATE FUNCTION spGetOrderDetailsFromGlobalCustomerId(GlobalCustomerId text, DateFrom timestamp, DateTo timestamp)
RETURNS TABLE (OrderDetailId int, OrderDate timestamp, OrganizationName text, AdvanceId text, CustomerName text, CustomerStatus text)
LANGUAGE sql AS $$
    SELECT o.OrderDetailId, o.OrderDate, o.OrganizationName, o.AdvanceId, c.CustomerName, o.CustomerStatus
    FROM OrderDetail o JOIN Customer c ON c.CustomerId = o.CustomerId
    WHERE c.GlobalCustomerId = $1 AND o.OrderDate >= $2::date AND o.OrderDate < $3::date + 1
    ORDER BY o.OrderDate, o.OrderDetailId
$$;

-- One row per item of an order.
CREATE FUNCTION spGetOrderDetailsFromOrderId_MobApp(OrderId text)
RETURNS TABLE (CustomerMobile text, ExpectedDate timestamp, Quantity int, Weight numeric, SubTypeName text, OrderTypeId int, Images text)
LANGUAGE sql AS $$
    SELECT c.CustomerMobile, i.ExpectedDate, i.Quantity, i.Weight, i.SubTypeName, i.OrderTypeId, i.Images
    FROM OrderItem i JOIN OrderDetail o ON o.OrderDetailId = i.OrderDetailId JOIN Customer c ON c.CustomerId = o.CustomerId
    WHERE o.OrderDetailId::text = $1
    ORDER BY i.OrderItemId
$$;

INSERT INTO Customer VALUES (1, 'GC1001', 'Asha Rao', '9800011111'), (2, 'GC2002', 'Vikram Shah', NULL);
INSERT INTO OrderDetail VALUES
    (501, 1, '2026-03-05 11:30', 'Mumbai Central', 'ADV-501', 'In Production'),
    (502, 1, '2026-03-31 18:00', 'Pune Camp', NULL, 'Ready'),
    (503, 1, '2026-04-01 09:00', 'Mumbai Central', 'ADV-503', 'Booked'),
    (601, 2, '2026-03-10 10:00', 'Delhi', 'ADV-601', 'Delivered');
INSERT INTO OrderItem VALUES
    (1, 501, '2026-04-10', 1, 12.500, 'Name Pendant', 1,
        '<Images><ImageUrl>pendant-front.jpg</ImageUrl></Images><Images><ImageUrl>pendant-back.jpg</ImageUrl></Images>'),
    (2, 501, '2026-04-12', 2, 8.250, 'Chain', 2,
        '<Images><ImageUrl>chain-1.jpg</ImageUrl></Images><Images><ImageUrl>chain-2.jpg</ImageUrl></Images>'),
    (3, 501, NULL, 1, NULL, 'Ring', NULL, NULL),
    (4, 502, '2026-04-20', 1, 4.000, 'Bangle', 2, '<Images><ImageUrl>bangle.jpg</ImageUrl></Images>');
