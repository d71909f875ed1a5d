/*
 * Stores the configurable action buttons in a local SQLite table and sends a button's request over
 * HTTP. InitSql seeds four default rows into an empty table. If the table already has rows and any
 * of them still holds the color "ffbb0f", it recolors the rows by position instead. Update and
 * List read and write rows through the GetDatabaseConnection and AttemptAndRetry helpers of
 * BaseDatabase, each call passing 3 to AttemptAndRetry. ExecuteAction does not touch storage: it
 * sends a GET to the given Uri and turns every outcome, exceptions included, into an
 * ActionHttpResponse instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using EmsMobileApp.Database;
using EmsMobileApp.Helpers;
using SQLite;

namespace EmsMobileApp.Model
{
    public class ActionButton : BaseDatabase
    {
        private string name;
        private string color;
        private string url;

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Color
        {
            get { return color; }
            set { color = value; }
        }

        public string Url
        {
            get { return url; }
            set { url = value; }
        }

        /// <summary>
        /// The method returns void, so callers get no task to await and seeding may still be
        /// running after they continue. The row count decides between first-run seeding and the
        /// recoloring branch.
        /// </summary>
        public static async void InitSql()
        {
            SQLiteAsyncConnection conn = await GetDatabaseConnection<ActionButton>().ConfigureAwait(false);

            // Check for table existence
            int count = await conn.Table<ActionButton>().CountAsync();

            if (count == 0)
            {
                // The four defaults share Constants.DEFAULT_URL and differ only in name and color.
                // They are written together by one InsertAllAsync call wrapped in AttemptAndRetry.
                var actionButtons = new List<ActionButton>();

                ActionButton btn1 = new ActionButton
                {
                    Name = Constants.DEFAULT_BUTTON_1_NAME,
                    Color = Constants.DEFAULT_BUTTON_1_COLOR,
                    Url = Constants.DEFAULT_URL
                };
                actionButtons.Add(btn1);

                ActionButton btn2 = new ActionButton
                {
                    Name = Constants.DEFAULT_BUTTON_2_NAME,
                    Color = Constants.DEFAULT_BUTTON_2_COLOR,
                    Url = Constants.DEFAULT_URL
                };
                actionButtons.Add(btn2);

                ActionButton btn3 = new ActionButton
                {
                    Name = Constants.DEFAULT_BUTTON_3_NAME,
                    Color = Constants.DEFAULT_BUTTON_3_COLOR,
                    Url = Constants.DEFAULT_URL
                };
                actionButtons.Add(btn3);

                ActionButton btn4 = new ActionButton
                {
                    Name = Constants.DEFAULT_BUTTON_4_NAME,
                    Color = Constants.DEFAULT_BUTTON_4_COLOR,
                    Url = Constants.DEFAULT_URL
                };
                actionButtons.Add(btn4);

                await AttemptAndRetry(async () => await conn.InsertAllAsync(actionButtons).ConfigureAwait(false), 3);
            }
            else
            {
                // Recoloring runs only when at least one row still has the color "ffbb0f", and a
                // single such row is enough to rewrite the colors of every row.
                int altered = await conn.Table<ActionButton>().CountAsync(r => r.Color == "ffbb0f");
                if (altered > 0)
                {
                    List<ActionButton> existingButtons = await conn.Table<ActionButton>().ToListAsync();

                    // Colors are assigned by position, in the order the query returns rows: the
                    // first four rows get default colors 1 to 4. A fifth or later row is still
                    // passed to UpdateAsync but keeps its current color.
                    int idx = 0;
                    foreach(var item in existingButtons)
                    {
                        if(idx == 0)
                        {
                            item.Color = Constants.DEFAULT_BUTTON_1_COLOR;
                        }
                        else if(idx == 1)
                        {
                            item.Color = Constants.DEFAULT_BUTTON_2_COLOR;
                        }
                        else if(idx == 2)
                        {
                            item.Color = Constants.DEFAULT_BUTTON_3_COLOR;
                        }
                        else if(idx == 3)
                        {
                            item.Color = Constants.DEFAULT_BUTTON_4_COLOR;
                        }
                        await conn.UpdateAsync(item);
                        idx += 1;
                    }
                }
            }
        }

        public static async Task<int> Update(ActionButton button)
        {
            SQLiteAsyncConnection conn = await GetDatabaseConnection<ActionButton>().ConfigureAwait(false);

            return await AttemptAndRetry(async () => await conn.UpdateAsync(button).ConfigureAwait(false), 3);
        }

        public static async Task<List<ActionButton>> List()
        {
            SQLiteAsyncConnection conn = await GetDatabaseConnection<ActionButton>().ConfigureAwait(false);

            return await AttemptAndRetry(async () => await conn.Table<ActionButton>().ToListAsync().ConfigureAwait(false), 3);
        }

        /// <summary>
        /// The body is read as text only for success codes; otherwise the reason phrase becomes the
        /// message.
        /// </summary>
        public static async Task<ActionHttpResponse> ExecuteAction(Uri uri)
        {
            var result = new ActionHttpResponse();

            try
            {
                using (HttpClient client = new HttpClient())
                {
                    // Seven seconds caps the whole request. A timeout surfaces as an exception and
                    // is handled by the catch below.
                    client.Timeout = TimeSpan.FromSeconds(7.0);
                    var response = await client.GetAsync(uri);
                    // Code holds the HttpStatusCode enum name, such as "OK" or "NotFound", not the
                    // numeric value.
                    result.Code = response.StatusCode.ToString();
                    if (response.IsSuccessStatusCode is false)
                    {
                        result.Message = response.ReasonPhrase;
                        result.IsError = true;
                    }
                    else
                    {
                        result.Message = await response.Content.ReadAsStringAsync();
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, such as a timeout or a connection failure, is reported with the
                // literal code "500" and the exception message, so callers only need to check
                // IsError.
                result.Code = "500";
                result.Message = e.Message;
                result.IsError = true;
            }

            return result;
        }
    }
}
