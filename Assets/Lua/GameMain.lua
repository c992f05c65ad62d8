-- Lua entry (XXConst.luaEnterFile): the functions that XXMain fetches after running it.
print("GameMain start")

function RecvIMChatMsgInfo(...)
    print("RecvIMChatMsgInfo", ...)
end

function CCallLuaFunc(...)
    print("CCallLuaFunc", ...)
end

function GetLuaValueByKey(...)
    print("GetLuaValueByKey", ...)
end
