/*
 * Stand-in for the Windows iphlpapi.dll function SendARP, which
 * OWBIRCameraDetectControl imports to show a camera's MAC address.
 * Built by stubs/Stubs.csproj into libiphlpapi.so and mapped to
 * "iphlpapi.dll" by the dllmap in NORVAVAN.IRCamera.dll.config.
 *
 * It answers from this machine's ARP table (/proc/net/arp). An address of
 * this machine itself is not in that table; it answers with the hardware
 * address of the interface that holds it (all zero for loopback). Any other
 * address that is not in the table fails with ERROR_GEN_FAILURE, as the
 * Windows call does when no ARP reply arrives.
 */
#include <stdint.h>
#include <stdio.h>
#include <ifaddrs.h>
#include <netinet/in.h>
#include <arpa/inet.h>

#define NO_ERROR 0
#define ERROR_GEN_FAILURE 31

#define MAC_LEN 6

static int parse_mac(const char *text, uint8_t *mac)
{
    unsigned int b[MAC_LEN];
    int i;
    if (sscanf(text, "%x:%x:%x:%x:%x:%x", &b[0], &b[1], &b[2], &b[3], &b[4], &b[5]) != MAC_LEN)
        return 0;
    for (i = 0; i < MAC_LEN; i++)
        mac[i] = (uint8_t)b[i];
    return 1;
}

/* Looks dest up in /proc/net/arp; complete entries only (flag 0x2). */
static int lookup_arp(uint32_t dest, uint8_t *mac)
{
    char line[256];
    int found = 0;
    FILE *f = fopen("/proc/net/arp", "r");
    if (f == NULL)
        return 0;
    if (fgets(line, sizeof line, f) == NULL) /* header */
    {
        fclose(f);
        return 0;
    }
    while (!found && fgets(line, sizeof line, f) != NULL)
    {
        char ip[64], hwtype[16], flags[16], hw[64];
        struct in_addr addr;
        unsigned int fl;
        if (sscanf(line, "%63s %15s %15s %63s", ip, hwtype, flags, hw) != 4)
            continue;
        if (inet_pton(AF_INET, ip, &addr) != 1 || addr.s_addr != dest)
            continue;
        if (sscanf(flags, "%x", &fl) != 1 || (fl & 0x2) == 0)
            continue;
        found = parse_mac(hw, mac);
    }
    fclose(f);
    return found;
}

/* Finds the interface that holds dest and reads its hardware address. */
static int lookup_own(uint32_t dest, uint8_t *mac)
{
    struct ifaddrs *list, *p;
    int found = 0;
    if (getifaddrs(&list) != 0)
        return 0;
    for (p = list; p != NULL && !found; p = p->ifa_next)
    {
        char path[128], text[64];
        FILE *f;
        if (p->ifa_addr == NULL || p->ifa_addr->sa_family != AF_INET)
            continue;
        if (((struct sockaddr_in *)p->ifa_addr)->sin_addr.s_addr != dest)
            continue;
        snprintf(path, sizeof path, "/sys/class/net/%s/address", p->ifa_name);
        f = fopen(path, "r");
        if (f == NULL)
            continue;
        if (fgets(text, sizeof text, f) != NULL)
            found = parse_mac(text, mac);
        fclose(f);
    }
    freeifaddrs(list);
    return found;
}

/* DestIP and SrcIP are in network byte order, as the Windows call takes them. */
int SendARP(uint32_t DestIP, uint32_t SrcIP, uint8_t *pMacAddr, int *PhyAddrLen)
{
    (void)SrcIP;
    if (!lookup_arp(DestIP, pMacAddr) && !lookup_own(DestIP, pMacAddr))
        return ERROR_GEN_FAILURE;
    *PhyAddrLen = MAC_LEN;
    return NO_ERROR;
}
