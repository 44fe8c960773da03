using System.Globalization;
using LicenseForge.Core;

namespace Confuser.Commerce;

/// <summary>Fixed client messages.</summary>
public static class Messages
{
    /// <summary>
    /// Walks from the current UI culture up through its parents, such as "zh-TW" to "zh-Hant" to
    /// "zh", and stops before the invariant culture. An unknown key makes Enum.Parse throw rather
    /// than return a fallback.
    /// </summary>
    [ProtectedMethod(Rename = false)]
    public static string Get(string key) {
        var culture = CultureInfo.CurrentUICulture;
        while (culture is not null) {
            // The length check lets a shorter table fall through to its parent culture instead of
            // indexing past its end.
            if (Table.TryGetValue(culture.Name, out var values) && values.Length > (int)Enum.Parse<MessageKey>(key))
                return values[(int)Enum.Parse<MessageKey>(key)];
            // Parent of the invariant culture is itself, so mapping it to null ends the loop.
            culture = culture.Parent == CultureInfo.InvariantCulture ? null : culture.Parent;
        }
        // Every table must list its strings in MessageKey order, because the enum value is the
        // array index.
        return Table["en"][(int)Enum.Parse<MessageKey>(key)];
    }

    /// <summary>
    /// Error text is matched by substring in this order, so an error naming both "server" and
    /// "proxy" reports the server. Any other error wins over an available update.
    /// </summary>
    [ProtectedMethod(Rename = false)]
    public static string UpdateResult(string? error, Release? update, bool checkedOnline, string installedVersion)
        => error?.Contains("server", StringComparison.OrdinalIgnoreCase) == true ? Get("ServerUnavailable")
            : error?.Contains("proxy", StringComparison.OrdinalIgnoreCase) == true ? Get("ProxyUnavailable")
            : error?.Contains("public key", StringComparison.OrdinalIgnoreCase) == true ? Get("Trust")
            : error is not null ? Get("Invalid")
            : update is not null ? string.Format(Get("UpdateAvailable"), update.Version)
            : checkedOnline ? Get("UpToDate").Replace("%s", installedVersion)
            : $"{Get("Offline")} {installedVersion}";
    /// <summary>
    /// Each array holds 17 entries. Adding a key means appending to every language or relying on
    /// the parent and "en" fallback.
    /// </summary>
    private static readonly Dictionary<string, string[]> Table = new() {
        ["en"] = ["Expired or invalid. Buy again.", "ID not found. Buy again.", "Not verified.",
            "Already have it on another PC.", "Activated", "Try again.", "Client needs an update.",
            "Network", "Server unavailable. Try again.", "Invalid", "Activated on this PC.",
            "Explainer v2.2", "Update to {0} available online.", "Latest on %s.", "Offline. Using", "Proxy",
            "Untrusted update key. Reinstall."],
        ["id"] = ["Kedaluwarsa atau tidak sah. Beli lagi.", "ID tidak ditemukan. Beli lagi.", "Belum terverifikasi.",
            "Sudah aktif di PC lain.", "Aktif", "Coba lagi.", "Perlu pembaruan.", "Jaringan",
            "Server tidak tersedia. Coba lagi.", "Tidak sah", "Aktif di PC ini.",
            "Explainer v2.2", "Pembaruan {0} tersedia daring.", "Terbaru di %s.",
            "Luring. Menggunakan", "Proksi",
            "Kunci pembaruan tidak dipercaya. Instal ulang."],
        ["ja"] = ["失効しているか無効です。再購入してください。", "ID が見つかりません。再購入してください。",
            "未確認。", "別のPCで有効化済みです。", "有効化済み", "やり直してください。",
            "アップデートが必要です。", "通信", "サーバーを利用できません。後でやり直してください。",
            "無効", "このPCで有効化済みです。",
            "Explainer v2.2", "ダウンロード可能なアップデート {0} があります。", "%s は最新です。",
            "オフライン。使用中", "プロキシ",
            "アップデートキーを信頼できません。再インストールしてください。"],
        ["ko"] = ["만료되었거나 유효하지 않습니다. 다시 구매하세요.", "ID를 찾을 수 없습니다. 다시 구매하세요.",
            "확인되지 않았습니다.", "다른 PC에서 이미 사용 중입니다.", "활성화됨", "다시 시도하세요.",
            "업데이트가 필요합니다.", "네트워크", "서버를 사용할 수 없습니다. 다시 시도하세요.",
            "유효하지 않음",
            "이 PC에서 활성화되었습니다.",
            "설명기 2.2버전", "다운로드 가능한 {0} 업데이트가 있습니다.", "%s 최신 버전입니다.",
            "오프라인. 사용 버전",
            "프록시",
            "업데이트 키를 신뢰할 수 없습니다. 다시 설치하세요."],
        ["zh"] = ["已过期或无效。请重新购买。", "未找到 ID。请重新购买。", "尚未验证。", "已在其他电脑激活。", "已激活",
            "请重试。", "客户端需要更新。", "网络", "服务器不可用。请重试。",
            "无效",
            "已在此电脑激活。",
            "解释器 v2.2", "{0} 的更新可从网络下载。", "%s 已是最新版本。",
            "离线。当前使用", "代理",
            "更新密钥不受信任。请重新安装。"],
        ["zh-Hant"] = ["已過期或無效。請重新購買。", "找不到 ID。請重新購買。", "尚未驗證。", "已在其他電腦啟動。",
            "已啟動", "請重試。", "客戶端需要更新。", "網路", "伺服器不可用。請重試。",
            "無效",
            "已在這台電腦啟動。",
            "解釋器 v2.2", "{0} 的更新可從網路下載。", "%s 已是最新版本。",
            "離線。目前使用", "代理",
            "更新金鑰不受信任。請重新安裝。"]
    };
}

/// <summary>Message names; each value is the index into every message table.</summary>
public enum MessageKey
{
    Expired, NotFound, NotVerified, OtherDevice, Activated, TryAgain, ClientUpdate, Network,
    ServerUnavailable, Invalid, ActivatedHere, Explainer, UpdateAvailable, UpToDate, Offline,
    ProxyUnavailable, Trust
}
