-- The sample site's Oracle data, loaded into SQLite for the Oracle stand-in.
CREATE TABLE PRODUCTS (NAME TEXT, CATEGORY TEXT, PRICE TEXT);
INSERT INTO PRODUCTS VALUES ('Chair', 'Furniture', '40');
INSERT INTO PRODUCTS VALUES ('Desk', 'Furniture', '250');
INSERT INTO PRODUCTS VALUES ('Lamp', 'Lighting', '25');
