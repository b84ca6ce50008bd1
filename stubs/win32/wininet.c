/* Stand-in for wininet.dll's InternetGetConnectedState (018 MailService) under Mono, built into
 * libwininet.so beside the exe: connected through the LAN when any network interface other than
 * loopback is up and running. */
#include <ifaddrs.h>
#include <net/if.h>

#define INTERNET_CONNECTION_LAN 0x02

int InternetGetConnectedState(int *flags, int reserved)
{
    struct ifaddrs *list, *item;
    int connected = 0;
    (void)reserved;
    if (getifaddrs(&list) != 0) {
        return 0;
    }
    for (item = list; item; item = item->ifa_next) {
        if ((item->ifa_flags & IFF_UP) && (item->ifa_flags & IFF_RUNNING) && !(item->ifa_flags & IFF_LOOPBACK)) {
            connected = 1;
        }
    }
    freeifaddrs(list);
    *flags = connected ? INTERNET_CONNECTION_LAN : 0;
    return connected;
}
