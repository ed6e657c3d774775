/*
 * Validates a folder-and-file-name definition string and parses it into lists of DefinitionUnit
 * objects. MakeDefinitionUnitPack runs checks on the whole string, splits it at its last backslash
 * into a folder part and a file part, and checks each folder segment. It then hands each part to
 * MakeUnitPack, which calls GetUnit repeatedly to turn bracketed tags such as [title] or
 * [tracknum;nn], and the literal text between them, into units. Every failure comes back as null
 * packs plus a Japanese message rather than an exception. Setting.IsValidDefinition is shared
 * state that ends true only when both parts parse.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace PLMusicFileCollecter
{
    /// <summary>
    /// Holds no state of its own apart from the Setting.IsValidDefinition flag written by
    /// MakeDefinitionUnitPack; the regexes, label table and MaxDigit at the bottom are read by
    /// GetUnit.
    /// </summary>
    static class DefinitionService
    {
        /// <summary>
        /// フォルダー・ファイル名定義チェック（ファイル・ファイル名定義のみ）
        /// </summary>
        /// <returns>エラーなし：true</returns>
        internal static bool CheckDefinition(string filePathDef)
        {
            // Only the file pack matters here. A pattern with no folder part, such as "[title]",
            // parses with a null folder pack, and a file pack is returned only on success.
            var (_ /* folderUnitPack */, fileUnitPack, _ /* errMsg */) = MakeDefinitionUnitPack(filePathDef);
            return fileUnitPack is not null;    // フォルダー・ファイル名定義の正しさ
        }

        /// <summary>
        /// フォルダー・ファイル名定義パック作成
        /// </summary>
        /// <returns>エラーなし: フォルダー定義パック, ファイル定義パック</returns>
        internal static (List<DefinitionUnit>? FolderUnitPack, List<DefinitionUnit>? FileUnitPack, string ErrMsg) MakeDefinitionUnitPack(string filePathDef)
        {
            // This is the working text: a single leading backslash is removed from it below, so
            // all later checks see the pattern without it, while filePathDef stays as passed.
            string _filePathDef = string.Copy(filePathDef);

            // The flag is cleared before any check so that every early return leaves it false;
            // only the full success path near the end sets it back to true.
            Setting.IsValidDefinition = false;  // エラーの可能性大からセット

            // Null or empty input fails here, before any regex or index is applied to it.
            if (string.IsNullOrEmpty(_filePathDef))
            {
                return (null, null, "フォルダー・ファイル名定義がありません");
            }

            // Only leading whitespace of the whole pattern is caught here; blanks that follow a
            // backslash are caught later, per folder segment and for the file part, e.g.
            // "[artist]\ [title]".
            if (Setting.regexWhiteSpaceHead.IsMatch(_filePathDef))
            {
                return (null, null, "フォルダー・ファイル名定義の先頭は空白文字にできません");
            }

            // The whole pattern is screened once with Setting's character regex; any match rejects
            // it before any splitting or parsing.
            if (Setting.regexNotForFilenameButYenQuestion.IsMatch(_filePathDef))
            {
                return (null, null, "フォルダー・ファイル名定義に使用できない文字が使われています");
            }

            // One leading backslash is allowed and ignored, so "\[artist]\[title]" parses like
            // "[artist]\[title]"; a lone "\" or a pattern starting with two backslashes is
            // rejected.
            if (_filePathDef.StartsWith(@"\"))
            {
                if (_filePathDef.Length == 1)
                {
                    return (null, null, "フォルダー・ファイル名定義が正しくありません");
                }

                _filePathDef = _filePathDef.Substring(1);
                if (_filePathDef.StartsWith(@"\"))
                {
                    return (null, null, @"フォルダー名定義の""\\""が不正です");
                }
            }

            // A trailing backslash would leave the file part empty, e.g. "[artist]\".
            if (_filePathDef.EndsWith(@"\"))
            {
                return (null, null, @"フォルダー・ファイル名定義の末尾は'\'にできません");
            }

            // フォルダー・ファイル名分割
            string folderDef, fileDef;
            // The split is purely textual at the last backslash and ignores brackets:
            // "[artist]\[album]\[title]" gives folderDef "[artist]\[album]" and fileDef "[title]".
            // A backslash inside a tag therefore cuts the tag across the two parts, and both
            // halves then fail to parse.
            var posBackSlash = _filePathDef.LastIndexOf('\\');
            if (posBackSlash >= 0)
            {
                folderDef = _filePathDef.Substring(0, posBackSlash);
                // The file part is everything after the separator; it has at least one character
                // because a trailing backslash was rejected above.
                fileDef = _filePathDef.Substring(posBackSlash + 1, _filePathDef.Length - posBackSlash - 1);
            }
            else
            {
                // With no backslash the whole pattern names the file, and folderDef stays empty,
                // so no folder pack is built.
                folderDef = "";
                fileDef = _filePathDef;
            }

            if (folderDef.Length > 0)
            {
                // Segments are only checked here, not parsed; the folder part is parsed later as
                // one string.
                var folderDefs = folderDef.Split('\\');
                foreach (var elem in folderDefs)
                {
                    // An empty segment comes from a doubled backslash: "[artist]\\[title]" gives
                    // folderDef "[artist]\", whose split yields "[artist]" and "". Blank-only
                    // segments fail the same way.
                    if (string.IsNullOrWhiteSpace(elem))
                    {
                        return (null, null, $@"フォルダー名定義""\{elem}""が不正です");
                    }

                    // A segment may neither begin nor end with a space; only the ASCII space
                    // character is tested by these two checks.
                    if (elem.StartsWith(" "))
                    {
                        return (null, null, $@"フォルダー名定義""\{elem}""の先頭は空白にできません");
                    }

                    if (elem.EndsWith(" "))
                    {
                        return (null, null, $@"フォルダー名定義""\{elem}""の末尾は空白にできません");
                    }
                }
            }

            // A blank-only file part such as "[artist]\   " is rejected; unlike folder segments, a
            // file part ending in spaces is not checked.
            if (string.IsNullOrWhiteSpace(fileDef))
            {
                return (null, null, @"ファイル名定義がありません");
            }

            if (fileDef.StartsWith(" "))
            {
                return (null, null, $@"ファイル名定義""{fileDef}""の先頭は空白にできません");
            }

            // Stays null when the pattern has no folder part, so a null folder pack can also be
            // part of a successful result.
            List<DefinitionUnit>? folderUnitPack;
            if (folderDef.Length > 0)
            {
                (folderUnitPack, var errMsgFolder) = MakeUnitPack(folderDef);
                if (folderUnitPack is null)
                {
                    return (null, null, $@"フォルダー名定義: {errMsgFolder}");
                }
            }
            else
            {
                folderUnitPack = null;
            }

            // The file part is parsed only after the folder part succeeded, so a folder error is
            // the one reported when both parts are bad.
            var (fileUnitPack, errMsgFile) = MakeUnitPack(fileDef);
            if (fileUnitPack is null)
            {
                // On a file-part error, the folder pack already parsed is still returned alongside
                // the message, while the validity flag stays false.
                return (folderUnitPack, null, $@"ファイル名定義: {errMsgFile}");
            }

            // Reached only when every check and both parses have passed.
            Setting.IsValidDefinition = true;

            return (folderUnitPack, fileUnitPack, "");
        }

        /// <summary>
        /// ユニットリスト作成
        /// </summary>
        /// <returns>エラーなし: ユニットリスト, エラー内容</returns>
        static (List<DefinitionUnit>? UnitPack, string ErrMsg) MakeUnitPack(string defText)
        {
            // Units are collected in text order, one GetUnit call per unit. An empty defText
            // yields an empty list, though MakeDefinitionUnitPack never passes one.
            var retList = new List<DefinitionUnit>();

            var pos = 0;
            // Each successful GetUnit returns a position past the unit it read, so the loop always
            // advances. For "[tracknum;nn] [title]": tracknum with Length 2 ends at 13, the text "
            // " ends at 14, and title ends at 21, the string length, so the loop stops.
            while (pos < defText.Length)
            {
                var (unit, newPos, errMsg) = GetUnit(defText, pos);
                if (unit is not null)
                {
                    retList.Add(unit);
                    pos = newPos;
                }
                else
                {
                    // The first bad unit ends parsing; units already read are dropped and only the
                    // message is passed up.
                    return (null, errMsg);
                }
            }

            return (retList, "");
        }

        /// <summary>
        /// 定義ユニットオブジェクト作成（フォルダー・ファイル名定義構文解析）
        /// </summary>
        /// <param name="pos">defTextのインデックス</param>
        /// <returns>
        /// エラーなし: ユニットオブジェクト, 終了インデックス + 1, エラー内容
        /// </returns>
        static (DefinitionUnit? Unit, int NewPos, string ErrMsg) GetUnit(string defText, int pos)
        {
            // Reads exactly one unit starting at pos: a bracketed tag when defText[pos] is '[',
            // otherwise a run of literal text. On success NewPos is the index just past the unit;
            // on error a null unit comes back with a message, and MakeUnitPack ignores the
            // position.
            var checkPos = pos;
            var buf = new System.Text.StringBuilder();

            if (defText[checkPos] == '[')
            {
                // The first ']' after the '[' closes the tag, so a stray '[' inside, as in
                // "[ti[tle]", becomes part of the tag text and fails as an unknown tag.
                var ep = defText.IndexOf(']', checkPos);
                if (ep < 0)
                {
                    return (null, checkPos, @"'['の対となる']'が存在しません");
                }

                var unitDefine = defText.Substring(checkPos + 1, ep - checkPos - 1);    // 前後の[]を取る

                var i = unitDefine.IndexOf(';');
                // The tag name is the text before the first ';', or the whole tag if there is
                // none. It is lowercased, so "[Title]" matches, while arguments after ';' keep
                // their case for the checks below.
                var unitTypeStr = (i >= 0 ? unitDefine.Substring(0, i) : unitDefine).ToLower();

                // An empty tag "[]" gives an empty name that no case would match, so it gets its
                // own message here.
                if (unitDefine.Length == 0)
                {
                    return (null, checkPos, @"[]の内容がありません");
                }

                switch (unitTypeStr)
                {
                    case "title":
                    {
                        // Plain tags take no arguments. The name equals the whole lowercased tag
                        // only when there is no ';', so "[title;x]" and even "[title;]" are syntax
                        // errors. Length and StartNum are -1 for such units.
                        if (unitTypeStr == unitDefine.ToLower())
                        {
                            return (new DefinitionUnit(UnitType.title, -1, -1, ""), ep + 1, "");
                        }
                        else
                        {
                            // The label lookup finds its key because the case names equal the
                            // UnitType member names used as UnitTypeStrDic keys.
                            return (null, checkPos, $@"{UnitTypeStrDic[unitTypeStr]}({unitTypeStr})の構文が正しくありません");
                        }
                    }

                    case "album":
                    {
                        if (unitTypeStr == unitDefine.ToLower())
                        {
                            return (new DefinitionUnit(UnitType.album, -1, -1, ""), ep + 1, "");
                        }
                        else
                        {
                            return (null, checkPos, $@"{UnitTypeStrDic[unitTypeStr]}({unitTypeStr})の構文が正しくありません");
                        }
                    }

                    case "artist":
                    {
                        if (unitTypeStr == unitDefine.ToLower())
                        {
                            return (new DefinitionUnit(UnitType.artist, -1, -1, ""), ep + 1, "");
                        }
                        else
                        {
                            return (null, checkPos, $@"{UnitTypeStrDic[unitTypeStr]}({unitTypeStr})の構文が正しくありません");
                        }
                    }

                    case "albumartist":
                    {
                        if (unitTypeStr == unitDefine.ToLower())
                        {
                            return (new DefinitionUnit(UnitType.albumartist, -1, -1, ""), ep + 1, "");
                        }
                        else
                        {
                            return (null, checkPos, $@"{UnitTypeStrDic[unitTypeStr]}({unitTypeStr})の構文が正しくありません");
                        }
                    }

                    case "composer":
                    {
                        if (unitTypeStr == unitDefine.ToLower())
                        {
                            return (new DefinitionUnit(UnitType.composer, -1, -1, ""), ep + 1, "");
                        }
                        else
                        {
                            return (null, checkPos, $@"{UnitTypeStrDic[unitTypeStr]}({unitTypeStr})の構文が正しくありません");
                        }
                    }

                    case "comment":
                    {
                        if (unitTypeStr == unitDefine.ToLower())
                        {
                            return (new DefinitionUnit(UnitType.comment, -1, -1, ""), ep + 1, "");
                        }
                        else
                        {
                            return (null, checkPos, $@"{UnitTypeStrDic[unitTypeStr]}({unitTypeStr})の構文が正しくありません");
                        }
                    }

                    case "genre":
                    {
                        if (unitTypeStr == unitDefine.ToLower())
                        {
                            return (new DefinitionUnit(UnitType.genre, -1, -1, ""), ep + 1, "");
                        }
                        else
                        {
                            return (null, checkPos, $@"{UnitTypeStrDic[unitTypeStr]}({unitTypeStr})の構文が正しくありません");
                        }
                    }

                    case "year":
                    {
                        // The regex accepts the date token in any letter case, but the exact
                        // comparison below decides: only "yyyy" or "yy" is a year, stored as
                        // Length 4 or 2. "YYYY" matches the regex yet fails here.
                        var match = regexMetaDataWithDateTime.Match(unitDefine);
                        if (match.Success)
                        {
                            var dateExp = match.Groups["dateexp"].Value;
                            if (dateExp == "yyyy" || dateExp == "yy")
                            {
                                return (new DefinitionUnit(UnitType.year, dateExp.Length, -1, ""), ep + 1, "");
                            }
                            else
                            {
                                return (null, checkPos, $@"{UnitTypeStrDic[unitTypeStr]}({unitTypeStr})の構文が正しくありません");
                            }
                        }
                        else
                        {
                            return (null, checkPos, $@"{UnitTypeStrDic[unitTypeStr]}({unitTypeStr})の構文が正しくありません");
                        }
                    }

                    case "tracknum":
                    {
                        // The width is the count of 'n' letters, in either case: "[tracknum;nnn]"
                        // gives Length 3. More than MaxDigit letters gets the too-many-digits
                        // message rather than the syntax one.
                        var match = regexMetaDataWithN.Match(unitDefine);
                        if (match.Success)
                        {
                            var digitStr = match.Groups["digit"].Value;
                            if (digitStr.Length <= MaxDigit)
                            {
                                return (new DefinitionUnit(UnitType.tracknum, digitStr.Length, -1, ""), ep + 1, "");
                            }
                            else
                            {
                                return (null, checkPos, $@"{UnitTypeStrDic[unitTypeStr]}({unitTypeStr})の桁数が大きすぎます");
                            }
                        }
                        else
                        {
                            return (null, checkPos, $@"{UnitTypeStrDic[unitTypeStr]}({unitTypeStr})の構文が正しくありません");
                        }
                    }

                    case "tracktotal":
                    {
                        // tracktotal, discnum and disctotal follow the tracknum rule;
                        // regexMetaDataWithN accepts any of the four names, and the case label has
                        // already fixed which type is built.
                        var match = regexMetaDataWithN.Match(unitDefine);
                        if (match.Success)
                        {
                            var digitStr = match.Groups["digit"].Value;
                            if (digitStr.Length <= MaxDigit)
                            {
                                return (new DefinitionUnit(UnitType.tracktotal, digitStr.Length, -1, ""), ep + 1, "");
                            }
                            else
                            {
                                return (null, checkPos, $@"{UnitTypeStrDic[unitTypeStr]}({unitTypeStr})の桁数が大きすぎます");
                            }
                        }
                        else
                        {
                            return (null, checkPos, $@"{UnitTypeStrDic[unitTypeStr]}({unitTypeStr})の構文が正しくありません");
                        }
                    }

                    case "discnum":
                    {
                        var match = regexMetaDataWithN.Match(unitDefine);
                        if (match.Success)
                        {
                            var digitStr = match.Groups["digit"].Value;
                            if (digitStr.Length <= MaxDigit)
                            {
                                return (new DefinitionUnit(UnitType.discnum, digitStr.Length, -1, ""), ep + 1, "");
                            }
                            else
                            {
                                return (null, checkPos, $@"{UnitTypeStrDic[unitTypeStr]}({unitTypeStr})の桁数が大きすぎます");
                            }
                        }
                        else
                        {
                            return (null, checkPos, $@"{UnitTypeStrDic[unitTypeStr]}({unitTypeStr})の構文が正しくありません");
                        }
                    }

                    case "disctotal":
                    {
                        var match = regexMetaDataWithN.Match(unitDefine);
                        if (match.Success)
                        {
                            var digitStr = match.Groups["digit"].Value;
                            if (digitStr.Length <= MaxDigit)
                            {
                                return (new DefinitionUnit(UnitType.disctotal, digitStr.Length, -1, ""), ep + 1, "");
                            }
                            else
                            {
                                return (null, checkPos, $@"{UnitTypeStrDic[unitTypeStr]}({unitTypeStr})の桁数が大きすぎます");
                            }
                        }
                        else
                        {
                            return (null, checkPos, $@"{UnitTypeStrDic[unitTypeStr]}({unitTypeStr})の構文が正しくありません");
                        }
                    }

                    case "filename":
                    {
                        if (unitTypeStr == unitDefine.ToLower())
                        {
                            return (new DefinitionUnit(UnitType.filename, -1, -1, ""), ep + 1, "");
                        }
                        else
                        {
                            return (null, checkPos, $@"{UnitTypeStrDic[unitTypeStr]}({unitTypeStr})の構文が正しくありません");
                        }
                    }

                    case "extension":
                    {
                        if (unitTypeStr == unitDefine.ToLower())
                        {
                            return (new DefinitionUnit(UnitType.extension, -1, -1, ""), ep + 1, "");
                        }
                        else
                        {
                            return (null, checkPos, $@"{UnitTypeStrDic[unitTypeStr]}({unitTypeStr})の構文が正しくありません");
                        }
                    }

                    case "fileupdate":
                    {
                        // Letter case matters in these comparisons, so "MM"/"M" mean month and
                        // "mm"/"m" minute. Length is the token length, and Text keeps the
                        // one-letter field code y, M, d, h, m or s; e.g. "[fileupdate;MM]" gives
                        // Length 2 and Text "M".
                        var match = regexMetaDataWithDateTime.Match(unitDefine);
                        if (match.Success)
                        {
                            var dateExp = match.Groups["dateexp"].Value;
                            if (dateExp == "yyyy" || dateExp == "yy")
                            {
                                return (new DefinitionUnit(UnitType.fileupdate, dateExp.Length, -1, "y"), ep + 1, "");
                            }
                            else if (dateExp == "MM" || dateExp == "M")
                            {
                                return (new DefinitionUnit(UnitType.fileupdate, dateExp.Length, -1, "M"), ep + 1, "");
                            }
                            else if (dateExp == "dd" || dateExp == "d")
                            {
                                return (new DefinitionUnit(UnitType.fileupdate, dateExp.Length, -1, "d"), ep + 1, "");
                            }
                            else if (dateExp == "hh" || dateExp == "h")
                            {
                                return (new DefinitionUnit(UnitType.fileupdate, dateExp.Length, -1, "h"), ep + 1, "");
                            }
                            else if (dateExp == "mm" || dateExp == "m")
                            {
                                return (new DefinitionUnit(UnitType.fileupdate, dateExp.Length, -1, "m"), ep + 1, "");
                            }
                            else if (dateExp == "ss" || dateExp == "s")
                            {
                                return (new DefinitionUnit(UnitType.fileupdate, dateExp.Length, -1, "s"), ep + 1, "");
                            }
                            else
                            {
                                return (null, checkPos, $@"{UnitTypeStrDic[unitTypeStr]}({unitTypeStr})の構文が正しくありません");
                            }
                        }
                        else
                        {
                            return (null, checkPos, $@"{UnitTypeStrDic[unitTypeStr]}({unitTypeStr})の構文が正しくありません");
                        }
                    }

                    case "now":
                    {
                        // Parsed exactly like fileupdate, with the same field codes in Text; only
                        // the unit type differs.
                        var match = regexMetaDataWithDateTime.Match(unitDefine);
                        if (match.Success)
                        {
                            var dateExp = match.Groups["dateexp"].Value;
                            if (dateExp == "yyyy" || dateExp == "yy")
                            {
                                return (new DefinitionUnit(UnitType.now, dateExp.Length, -1, "y"), ep + 1, "");
                            }
                            else if (dateExp == "MM" || dateExp == "M")
                            {
                                return (new DefinitionUnit(UnitType.now, dateExp.Length, -1, "M"), ep + 1, "");
                            }
                            else if (dateExp == "dd" || dateExp == "d")
                            {
                                return (new DefinitionUnit(UnitType.now, dateExp.Length, -1, "d"), ep + 1, "");
                            }
                            else if (dateExp == "hh" || dateExp == "h")
                            {
                                return (new DefinitionUnit(UnitType.now, dateExp.Length, -1, "h"), ep + 1, "");
                            }
                            else if (dateExp == "mm" || dateExp == "m")
                            {
                                return (new DefinitionUnit(UnitType.now, dateExp.Length, -1, "m"), ep + 1, "");
                            }
                            else if (dateExp == "ss" || dateExp == "s")
                            {
                                return (new DefinitionUnit(UnitType.now, dateExp.Length, -1, "s"), ep + 1, "");
                            }
                            else
                            {
                                return (null, checkPos, $@"{UnitTypeStrDic[unitTypeStr]}({unitTypeStr})の構文が正しくありません");
                            }
                        }
                        else
                        {
                            return (null, checkPos, $@"{UnitTypeStrDic[unitTypeStr]}({unitTypeStr})の構文が正しくありません");
                        }
                    }

                    case "serial":
                    {
                        // Takes two arguments, 'n' letters for the width and a decimal start
                        // value: "[serial;nnn;1]" gives Length 3 and StartNum 1. This is the only
                        // unit built with a StartNum other than -1.
                        var match = regexSerialNumber.Match(unitDefine);
                        if (match.Success)
                        {
                            var digitStr = match.Groups["digit"].Value;
                            var startStr = match.Groups["start"].Value;
                            // The group holds only digits, so only a start value beyond the int
                            // range fails to parse; it is a syntax error.
                            if (!int.TryParse(startStr, out var startNum))
                            {
                                return (null, checkPos, $@"{UnitTypeStrDic[unitTypeStr]}({unitTypeStr})の構文が正しくありません");
                            }
                            // The width limit is checked only after the start value parsed, so an
                            // oversized start reports a syntax error even when the width is also
                            // too large.
                            if (digitStr.Length <= MaxDigit)
                            {
                                return (new DefinitionUnit(UnitType.serial, digitStr.Length, startNum, ""), ep + 1, "");
                            }
                            else
                            {
                                return (null, checkPos, $@"{UnitTypeStrDic[unitTypeStr]}({unitTypeStr})の桁数が大きすぎます");
                            }
                        }
                        else
                        {
                            return (null, checkPos, $@"{UnitTypeStrDic[unitTypeStr]}({unitTypeStr})の構文が正しくありません");
                        }
                    }
                }

                // Reached when the tag name matches no case, e.g. "[foo]" or "[bpm;nn]".
                return (null, checkPos, @"[]内の構文が正しくありません");
            }
            else
            {
                // Literal text runs until the end of defText or an unescaped '['. "?[" and "?]"
                // put a literal bracket into the text; any other pair starting with '?', a final
                // '?', or a bare ']' is an error. So "a?[b?]" becomes the text "a[b]".
                while (true)
                {
                    if (checkPos >= defText.Length)
                    {
                        if (buf.Length > 0)
                        {
                            // At the end of the string the text unit ends there, so NewPos equals
                            // defText.Length and MakeUnitPack stops.
                            return (new DefinitionUnit(UnitType.text, -1, -1, buf.ToString()), defText.Length, "");
                        }
                        else
                        {
                            return (null, checkPos, @"定義が正しくありません");
                        }
                    }

                    var s = defText.Substring(checkPos, 1);
                    if (s == "?")
                    {
                        // This test keeps Substring(checkPos, 2) inside the string; a '?' as the
                        // last character goes to the else branch instead.
                        if (checkPos + 2 <= defText.Length)
                        {
                            var s2 = defText.Substring(checkPos, 2);
                            if (s2 == "?[")
                            {
                                buf.Append("[");
                                checkPos += 2;
                            }
                            else if (s2 == "?]")
                            {
                                buf.Append("]");
                                checkPos += 2;
                            }
                            else
                            {
                                return (null, checkPos, $@"""{s2}""が正しくありません");
                            }
                        }
                        else
                        {
                            return (null, checkPos, @"?で終わることはできません");
                        }
                    }
                    else if (s[0] == '[')
                    {
                        if (buf.Length > 0)
                        {
                            // NewPos is left on the '[', so the next GetUnit call parses the tag
                            // that follows.
                            return (new DefinitionUnit(UnitType.text, -1, -1, buf.ToString()), checkPos, "");
                        }
                        else
                        {
                            return (null, pos, @"定義が正しくありません");
                        }
                    }
                    else if (s[0] == ']')
                    {
                        return (null, checkPos, @"']'が正しくありません");
                    }
                    else
                    {
                        buf.Append(s);
                        ++checkPos;
                    }
                }
            }
        }


        /// <summary>
        /// Group digit holds the run of 'n' letters and group start the start value; IgnoreCase
        /// lets both the tag name and the n letters be in any case.
        /// </summary>
        internal static Regex regexSerialNumber = new(@"^serial;(?<digit>n+);(?<start>[0-9]+)$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// The anchors require the whole tag to be exactly a name, ';' and a run of 'n' letters;
        /// ExplicitCapture keeps only the named group.
        /// </summary>
        internal static Regex regexMetaDataWithN = new(@"^(tracknum|tracktotal|discnum|disctotal);(?<digit>n+)$", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Compiled);
        /// <summary>
        /// The anchors require the whole tag to be a name, ';' and one listed token, so "yyy" or
        /// "mmm" fails to match. With IgnoreCase the token's letter case is left to GetUnit's exact
        /// comparisons.
        /// </summary>
        internal static Regex regexMetaDataWithDateTime = new(@"^(year|fileupdate|now);(?<dateexp>(yyyy|yy|dd|d|hh|h|mm|m|ss|s))$", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Compiled);

        /// <summary>
        /// Maps each UnitType member name, which GetUnit's lowercased tag names must equal, to the
        /// Japanese label shown in error messages.
        /// </summary>
        internal static readonly Dictionary<string, string> UnitTypeStrDic = new()
        {
            [System.Enum.GetName(typeof(UnitType), UnitType.text)!] = "入力文字",
            [System.Enum.GetName(typeof(UnitType), UnitType.title)!] = "曲名",
            [System.Enum.GetName(typeof(UnitType), UnitType.album)!] = "アルバム",
            [System.Enum.GetName(typeof(UnitType), UnitType.artist)!] = "アーティスト",
            [System.Enum.GetName(typeof(UnitType), UnitType.albumartist)!] = "アルバムアーティスト",
            [System.Enum.GetName(typeof(UnitType), UnitType.composer)!] = "作曲者",
            [System.Enum.GetName(typeof(UnitType), UnitType.comment)!] = "コメント",
            [System.Enum.GetName(typeof(UnitType), UnitType.genre)!] = "ジャンル",
            [System.Enum.GetName(typeof(UnitType), UnitType.year)!] = "リリース年",
            [System.Enum.GetName(typeof(UnitType), UnitType.tracknum)!] = "トラック番号",
            [System.Enum.GetName(typeof(UnitType), UnitType.tracktotal)!] = "トラック数",
            [System.Enum.GetName(typeof(UnitType), UnitType.discnum)!] = "ディスク番号",
            [System.Enum.GetName(typeof(UnitType), UnitType.disctotal)!] = "ディスク数",
            [System.Enum.GetName(typeof(UnitType), UnitType.filename)!] = "ファイル名",
            [System.Enum.GetName(typeof(UnitType), UnitType.extension)!] = "拡張子",
            [System.Enum.GetName(typeof(UnitType), UnitType.fileupdate)!] = "ファイル更新日付時刻",
            [System.Enum.GetName(typeof(UnitType), UnitType.now)!] = "現在日付時刻",
            [System.Enum.GetName(typeof(UnitType), UnitType.serial)!] = "連番",
        };

        /// <summary>
        /// Upper limit on the number of 'n' letters in tracknum, tracktotal, discnum, disctotal and
        /// serial tags; eleven letters, as in "[serial;nnnnnnnnnnn;1]", are rejected.
        /// </summary>
        internal static readonly int MaxDigit = 10;
    }
}
