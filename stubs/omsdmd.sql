-- OMS DMD (diamond), as the SQL Server stand-in serves it: the tables that CustomerOderStatus reads,
-- its two forms as PostgreSQL functions (by arity), and a few sample rows. Loaded anew by stubs/start.sh.
DROP FUNCTION IF EXISTS CustomerOderStatus(text, timestamp, timestamp);
DROP FUNCTION IF EXISTS CustomerOderStatus(text);
DROP TABLE IF EXISTS OrderItem, Orders;

CREATE TABLE Orders (Order_Id text PRIMARY KEY, globalCustomerID text, order_date timestamp, store_location text,
    Advance_id text, Customer_name text, current_status text, Mobile text);
CREATE TABLE OrderItem (ItemId int PRIMARY KEY, Order_Id text REFERENCES Orders, OrdD_Qty int, OrdD_MetalWt numeric(10, 3),
    OrdD_DiaWt numeric(10, 2), PCatM_Name text, design_url text);

-- A customer's orders dated from From_Date to To_Date, whole days.
CREATE FUNCTION CustomerOderStatus(globalCustomerID text, From_Date timestamp, To_Date timestamp)
RETURNS TABLE (Order_Id text, order_date timestamp, store_location text, Advance_id text, Customer_name text, current_status text)
LANGUAGE sql AS $$
    SELECT o.Order_Id, o.order_date, o.store_location, o.Advance_id, o.Customer_name, o.current_status
    FROM Orders o
    WHERE o.globalCustomerID = $1 AND o.order_date >= $2::date AND o.order_date < $3::date + 1
    ORDER BY o.order_date, o.Order_Id
$$;

-- One row per item of an order.
CREATE FUNCTION CustomerOderStatus(order_id text)
RETURNS TABLE (Mobile text, OrdD_Qty int, OrdD_MetalWt numeric, OrdD_DiaWt numeric, PCatM_Name text, design_url text)
LANGUAGE sql AS $$
    SELECT o.Mobile, i.OrdD_Qty, i.OrdD_MetalWt, i.OrdD_DiaWt, i.PCatM_Name, i.design_url
    FROM OrderItem i JOIN Orders o ON o.Order_Id = i.Order_Id
    WHERE i.Order_Id = $1
    ORDER BY i.ItemId
$$;

INSERT INTO Orders VALUES
    ('DMD-7001', 'GC1001', '2026-03-12 16:45', 'Mumbai Central', 'DADV-7001', 'Asha Rao', 'Diamond Setting', '9800011111'),
    ('DMD-7002', 'GC1001', '2026-02-28 12:00', 'Pune Camp', NULL, 'Asha Rao', 'Delivered', NULL);
INSERT INTO OrderItem VALUES
    (1, 'DMD-7001', 1, 5.125, 0.75, 'Solitaire Ring', 'https://images.example.com/dmd/solitaire.jpg'),
    (2, 'DMD-7001', 2, 3.400, NULL, 'Stud Earrings', NULL);
