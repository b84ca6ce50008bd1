/*
 * Holds SMTP mail settings and checks them by actually connecting, optionally authenticating, and
 * sending a test message from the outbox address to itself. One shared temporary instance is
 * created lazily under a lock and can be dropped so that the next request builds a fresh one.
 * IsMailSettingEffective tries every SecureSocketOptions mode in turn, gives each a ten-second
 * limit, and stops at the first mode whose IsVerifySuccess run succeeds. Both checking methods
 * turn exceptions into a (false, message) pair instead of throwing.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net.Security;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using MailKit;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;
using MimeKit.Text;

namespace MailService
{
    [DataContract]
    public class MailSetting
    {
        /// <summary>
        /// Shared temporary instance; it is null until GetTempMailSettingInstance first runs, and
        /// null again after DisposeTempMailSetting.
        /// </summary>
        private static MailSetting _tempMailSetting;
        private static readonly object TempMailSettingLock = new object();

        /// <summary>
        /// Backing field, so that the Password setter can also update the verification flag.
        /// </summary>
        private string _password;

        public MailSetting()
        {
            IsEnabled = 1;
            SmtpServer = string.Empty;
            SmtpPort = string.Empty;
            OutboxAddress = string.Empty;
            IsSSL = 0;
            Username = string.Empty;
            // Assigned through the setter, so a new instance starts with VerifyAccountFlag 0.
            Password = string.Empty;
            RecipientDomainLimit = string.Empty;
            Context = string.Empty;
        }

        [DataMember(Name = "isEnableMailService")]
        public int IsEnabled { get; private set; }

        /// <summary>
        /// SMTP 服务器 IP 地址
        /// </summary>
        [DataMember(Name = "smtpServer")]
        public string SmtpServer { get; set; }

        /// <summary>
        /// SMTP 服务器端口号
        /// </summary>
        [DataMember(Name = "smtpPort")]
        public string SmtpPort { get; set; }

        /// <summary>
        /// SSL 是否启用
        /// </summary>
        [DataMember(Name = "isSafeConnect")]
        public int IsSSL { get; set; }

        /// <summary>
        /// 发件箱地址
        /// </summary>
        [DataMember(Name = "outboxAddress")]
        public string OutboxAddress { get; set; }

        /// <summary>
        /// 验证帐户标识
        /// </summary>
        [DataMember(Name = "isCheckIdentity")]
        public int VerifyAccountFlag { get; set; }

        /// <summary>
        /// 是否启用 SMTP 服务器验证身份
        /// </summary>
        public bool IsVerifyAccount
        {
            // Only the exact value 1 counts as enabled; values such as 2 or -1 read as false.
            get { return VerifyAccountFlag == 1; }
            set { VerifyAccountFlag = value ? 1 : 0; }
        }

        /// <summary>
        /// SMTP 验证的用户名
        /// </summary>
        [DataMember(Name = "user")]
        public string Username { get; set; }

        /// <summary>
        /// SMTP 验证的密码
        /// </summary>
        [DataMember(Name = "passwd")]
        public string Password
        {
            get { return _password; }
            set
            {
                _password = value;
                // Overwrites VerifyAccountFlag: a non-empty password sets it to 1, and null or
                // empty sets it to 0, so whichever of Password and VerifyAccountFlag is assigned
                // last decides.
                IsVerifyAccount = !string.IsNullOrEmpty(value);
            }
        }

        /// <summary>
        /// 收件箱地址限制
        /// </summary>
        [DataMember(Name = "inboxLimit")]
        public string RecipientDomainLimit { get; set; }

        /// <summary>
        /// 应用程序上下文
        /// </summary>
        [DataMember(Name = "mContext")]
        public string Context { get; set; }

        /// <summary>
        /// 获取临时邮件配置对象实例
        /// </summary>
        /// <returns></returns>
        public static MailSetting GetTempMailSettingInstance()
        {
            // Double-checked locking: the outer test skips the lock once the instance exists, and
            // the inner test stops two threads that both saw null from each creating an instance.
            if (_tempMailSetting == null)
            {
                lock (TempMailSettingLock)
                {
                    if (_tempMailSetting == null) _tempMailSetting = new MailSetting();
                }
            }
            return _tempMailSetting;
        }

        /// <summary>
        /// 释放临时邮件配置对象
        /// </summary>
        public static void DisposeTempMailSetting()
        {
            // After this, the next GetTempMailSettingInstance call creates a new default instance
            // instead of returning the old values.
            if (_tempMailSetting != null)
                lock (TempMailSettingLock)
                {
                    _tempMailSetting = null;
                }
        }

        /// <summary>
        /// 邮箱配置是否合法
        /// </summary>
        /// <returns></returns>
        public async Task<(bool, string)> IsMailSettingEffective()
        {
            try
            {
                // Every mode the enum defines is a candidate, so the check walks through the
                // connection modes until one of them works.
                var smtpSecureSocketOptions = Enum.GetNames(typeof(SecureSocketOptions)).ToList();

                //优先使用 SslOnConnect 校验
                smtpSecureSocketOptions.Sort(
                    (current, other) =>
                    {
                        // Ranks SslOnConnect ahead of any other name; all other pairs compare as
                        // equal, which leaves their relative order to the sort.
                        if (string.Equals(current, SecureSocketOptions.SslOnConnect.ToString()))
                            return -1;

                        return 0;
                    });

                // Holds the reason from the most recent failed mode; the caller sees it if no mode
                // succeeds.
                var failedReason = "unknown error";

                foreach (var name in smtpSecureSocketOptions)
                    if (Enum.TryParse(name, out SecureSocketOptions secureSocketOptions))
                    {
                        var timeout = TimeSpan.FromSeconds(10);
                        using (var tokenSource = new CancellationTokenSource())
                        {
                            Sytazo.IO.Log.Info("准备开始校验：" + OutboxAddress + "--" + Username + "--" + "******" + "--" +
                                             SmtpPort + "--" + SmtpServer);

                            var cancellationToken = tokenSource.Token;
                            // Convert.ToInt32 throws on an empty or non-numeric port, such as the
                            // default "". That lands in the outer catch and ends the whole check
                            // with false, without trying further modes.
                            var verifyTask = IsVerifySuccess(OutboxAddress, Username, Password, SmtpServer,
                                Convert.ToInt32(SmtpPort), IsVerifyAccount, secureSocketOptions, cancellationToken);

                            // Races the attempt against a ten-second delay. If the delay finishes
                            // first, the token is cancelled, which the attempt's connect,
                            // authenticate, send and disconnect calls all receive, and the loop
                            // moves on to the next mode.
                            if (await Task.WhenAny(verifyTask,
                                    Task.Delay(timeout, cancellationToken)) != verifyTask)
                            {
                                Sytazo.IO.Log.Error("尝试 SMTP 服务器认证超时……");
                                failedReason = "Attempting SMTP server authentication timeout...";
                                tokenSource.Cancel();

                                //大量使用该方法，不能使用 LogMessage 将 Log 输出到界面
                                continue;
                            }

                            // WhenAny returned verifyTask here, so the task has already completed
                            // and Result does not block.
                            if (!verifyTask.Result.Item1)
                            {
                                failedReason = verifyTask.Result.Item2;
                                continue;
                            }

                            // The first mode that completes the whole connect, authenticate and
                            // send sequence ends the search.
                            return (true, "");
                        }
                    }

                // If the last mode tried failed with an exception message, that message is
                // returned even when earlier modes timed out.
                return (false, failedReason);
            }
            catch (Exception e)
            {
                Sytazo.IO.Log.Error("尝试 SMTP 服务器认证时发生异常，异常信息：" + e.Message);
                return (false, "尝试 SMTP 服务器认证时发生异常，异常信息：" + e.Message);
            }
        }


        /// <summary>
        /// Runs one full check on the thread pool with a single connection mode and reports (true,
        /// "") only after the test mail is sent and the client has disconnected; any exception,
        /// including cancellation, becomes (false, message).
        /// </summary>
        private static Task<(bool, string)> IsVerifySuccess(string outboxAddress, string username,
            string password, string smtpServer, int smtpPort, bool isCheckAuthentic,
            SecureSocketOptions secureSocketOptions,
            CancellationToken cancellationToken)
        {
            return Task.Run(async () =>
            {
                try
                {
                    Sytazo.IO.Log.Info($"开始尝试以 {secureSocketOptions} 方式连接 SMTP 服务器……");

                    using (var client = new SmtpClient())
                    {
                        //只接受校验通过的服务器证书
                        client.ServerCertificateValidationCallback +=
                            (sender, certificate, chain, errors) => errors == SslPolicyErrors.None; //普通用户不带证书

                        //使用指定的连接方式连接 SMTP 服务器
                        await client.ConnectAsync(smtpServer, smtpPort, secureSocketOptions, cancellationToken);

                        Sytazo.IO.Log.Info("SMTP 服务器连接成功，开始发送认证信息……");

                        // An early return inside this block skips sending mail, and the using
                        // block still disposes the client.
                        if (isCheckAuthentic)
                        {
                            //用户名和密码只在加密连接上发送
                            if (!client.IsSecure)
                                return (false, "SMTP 服务器连接未加密，不发送用户名和密码");

                            //如果配置界面校验身份验证，则发送用户名和密码进行验证
                            await client.AuthenticateAsync(username, password, cancellationToken);
                        }

                        // Sender, From and To all use the outbox address, so the test message goes
                        // to the account itself; MailboxAddress.Parse throws on a malformed
                        // address, which the catch turns into a failure.
                        var message = new MimeMessage
                        {
                            // 将发件箱配置为有效邮箱地址
                            Sender = MailboxAddress.Parse(outboxAddress),
                            Subject = GetMailSubject()
                        };
                        // 将发件箱配置为有效邮箱地址
                        message.From.Add(MailboxAddress.Parse(outboxAddress));
                        message.Body = new TextPart(TextFormat.Text) {Text = GetMailBody()}; // 邮件内容
                        message.To.Add(MailboxAddress.Parse(outboxAddress)); // 收件箱配置为有效邮箱地址

                        Sytazo.IO.Log.Info("认证通过，尝试发送邮件……");

                        //发送邮件到给定的发件箱，用于校验收件箱的规则
                        await client.SendAsync(message, cancellationToken);

                        Sytazo.IO.Log.Info("邮件发送成功，即将与 SMTP 服务器断开连接……");

                        //邮箱发送完毕，断开连接
                        await client.DisconnectAsync(true, cancellationToken);

                        Sytazo.IO.Log.Info("SMTP 服务器连接已断开……");

                        return (true, "");
                    }
                }
                catch (Exception e)
                {
                    Sytazo.IO.Log.Error("SMTP 校验过程发生异常，异常信息：" + e.Message);
                    return (false, "SMTP 校验过程发生异常，异常信息：" + e.Message);
                }
            }, cancellationToken);
        }

        private static string GetMailSubject()
        {
            // Uses Chinese text only when the parent of the current UI culture is named zh-CHS in
            // any letter case; every other culture gets English.
            return CultureInfo.CurrentUICulture.Parent.Name.ToUpper().Equals("ZH-CHS")
                ? "您的帐户已在会议平板上成功配置"
                : "Your account has been successfully configured on the conference tablet.";
        }

        private static string GetMailBody()
        {
            // Uses the same culture test as GetMailSubject, so the subject and body always share a
            // language.
            return CultureInfo.CurrentUICulture.Parent.Name.ToUpper().Equals("ZH-CHS")
                ? "您的账户已配置成功，可用于发送电子邮件。" + Environment.NewLine + "如果您以前从未这样做过，请登录到您的邮箱并尽快更改密码。"
                : "Your account has been configured to the following devices and used to send emails." +
                  Environment.NewLine +
                  "If you have never done this before,please log in to your mailbox and change your password as soon as possible.";
        }
    }
}
