CREATE TABLE bigtable (id bigint)
GO
CREATE TYPE dbo.BigIntListType AS TABLE (Id bigint)
GO
CREATE PROCEDURE dbo.TestProc @itemIds dbo.BigIntListType READONLY AS SELECT Id FROM @itemIds
GO
