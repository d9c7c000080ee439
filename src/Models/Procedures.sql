-- The stored procedures that the controllers call through System.Data.SqlClient (stubs/SqlClient.cs
-- hands the calls on to PostgreSQL, argument names without '@'). Run at start by SeedData.

-- Insert or update the extension of role roleid with the values passed.
CREATE OR REPLACE PROCEDURE AspNetRoles_Extend_Set(roleid text, percentreturn double precision,
    limitforreset integer, limitmembers integer, orders integer, isused boolean, remark text,
    currentutc timestamptz, updatedby text)
LANGUAGE plpgsql AS $$
BEGIN
    UPDATE "AspNetRolesExtend" SET "PercentReturn" = percentreturn, "LimitForReset" = limitforreset,
        "LimitMembers" = limitmembers, "Orders" = orders, "IsUsed" = isused, "Remark" = remark
    WHERE "RoleId" = roleid;
    IF NOT FOUND THEN
        INSERT INTO "AspNetRolesExtend" ("RoleId", "RoleName", "RoleImg", "RoleImgSmall", "PercentReturn",
            "LimitForReset", "LimitMembers", "Orders", "TotalUsers", "IsUsed", "Remark",
            "RatioTai", "RatioXiu", "RoleNameFake", "RoleRank")
        SELECT r."Id", r."Name", '', '', percentreturn, limitforreset, limitmembers, orders,
            (SELECT count(*) FROM "AspNetUserRoles" ur WHERE ur."RoleId" = r."Id"), isused, remark, 0, 0, r."Name", -1
        FROM "AspNetRoles" r WHERE r."Id" = roleid;
    END IF;
END $$;

-- Set the image of the extension of role roleid.
CREATE OR REPLACE PROCEDURE AspNetRoles_Info_Extend_UpdateImage(roleid text, infoimage text)
LANGUAGE plpgsql AS $$
BEGIN
    UPDATE "AspNetRolesExtend" SET "RoleImg" = infoimage, "RoleImgSmall" = infoimage WHERE "RoleId" = roleid;
END $$;

-- Every user leaves every extended role but SuperAdmins, Admins and Moderators; their VIP points go to 0.
CREATE OR REPLACE PROCEDURE ResetVip()
LANGUAGE plpgsql AS $$
BEGIN
    UPDATE "AspNetUsers" u SET "SportingTai" = 0, "SportingXiu" = 0, "SportingVIPWeek" = 0, "SportingVIPWeekKeep" = 0
    WHERE EXISTS (SELECT 1 FROM "AspNetUserRoles" ur JOIN "AspNetRolesExtend" e ON e."RoleId" = ur."RoleId"
        WHERE ur."UserId" = u."Id" AND e."RoleName" NOT IN ('SuperAdmins', 'Admins', 'Moderators'));
    DELETE FROM "AspNetUserRoles" ur USING "AspNetRolesExtend" e
    WHERE e."RoleId" = ur."RoleId" AND e."RoleName" NOT IN ('SuperAdmins', 'Admins', 'Moderators');
END $$;

-- Setting CURRENT_ROLL holds the number of bets (DAT_TAI, DAT_XIU) on the roll that is taking bets (RollStatus 1).
CREATE OR REPLACE FUNCTION CurrentRoll_Count() RETURNS trigger
LANGUAGE plpgsql AS $$
BEGIN
    UPDATE "Settings" SET "SettingContent" = (SELECT count(*) FROM "Transactions" t
        WHERE t."TransactionType" IN ('DAT_TAI', 'DAT_XIU')
        AND t."RollID" = (SELECT "RollID" FROM "Rolls" WHERE "RollStatus" = 1 ORDER BY "RollID" LIMIT 1))::text
    WHERE "SettingCode" = 'CURRENT_ROLL';
    RETURN NULL;
END $$;
CREATE OR REPLACE TRIGGER CurrentRoll_Transactions AFTER INSERT OR UPDATE OR DELETE ON "Transactions"
    FOR EACH STATEMENT EXECUTE FUNCTION CurrentRoll_Count();
CREATE OR REPLACE TRIGGER CurrentRoll_Rolls AFTER INSERT OR UPDATE OR DELETE ON "Rolls"
    FOR EACH STATEMENT EXECUTE FUNCTION CurrentRoll_Count();
