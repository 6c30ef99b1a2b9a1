/* Stand-in for the Windows iphlpapi.dll functions the Discovery Tool P/Invokes (SendARP,
 * CreateIpNetEntry, DeleteIpNetEntry; NetUtilities.IPHLPAPI), built as libiphlpapi.so so that Mono
 * finds it in the DLL's place. Same work on Linux: SendARP makes the kernel resolve the address (a
 * UDP datagram from the source address) and reads the answer from /proc/net/arp; the ARP table
 * entries are added and removed with SIOCSARP / SIOCDARP on the interface with the given index.
 * Addresses are IPv4 DWORDs in network byte order, as iphlpapi takes them. */
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <unistd.h>
#include <time.h>
#include <errno.h>
#include <ifaddrs.h>
#include <net/if.h>
#include <net/if_arp.h>
#include <netinet/in.h>
#include <arpa/inet.h>
#include <sys/ioctl.h>
#include <sys/socket.h>

#define NO_ERROR 0
#define ERROR_ACCESS_DENIED 5
#define ERROR_GEN_FAILURE 31
#define ERROR_BAD_NET_NAME 67
#define ERROR_INVALID_PARAMETER 87
#define ERROR_NOT_FOUND 1168

#define SENDARP_WAIT_MS 3000

typedef struct {
    uint32_t dwIndex;
    uint32_t dwPhysAddrLen;
    uint8_t bPhysAddr[8];
    uint32_t dwAddr;
    uint32_t dwType;
} MIB_IPNETROW;

/* The name of the interface holding the IPv4 address addr (network order); 0 if none. */
static int local_interface(uint32_t addr, char name[IF_NAMESIZE])
{
    struct ifaddrs *list, *i;
    int found = 0;
    if (getifaddrs(&list) != 0)
        return 0;
    for (i = list; i != NULL && !found; i = i->ifa_next) {
        if (i->ifa_addr != NULL && i->ifa_addr->sa_family == AF_INET
            && ((struct sockaddr_in *)i->ifa_addr)->sin_addr.s_addr == addr) {
            snprintf(name, IF_NAMESIZE, "%s", i->ifa_name);
            found = 1;
        }
    }
    freeifaddrs(list);
    return found;
}

/* Reads a "aa:bb:cc:dd:ee:ff" MAC into mac; the number of bytes read. */
static unsigned parse_mac(const char *text, uint8_t mac[8])
{
    unsigned b[8], n;
    n = sscanf(text, "%x:%x:%x:%x:%x:%x:%x:%x", &b[0], &b[1], &b[2], &b[3], &b[4], &b[5], &b[6], &b[7]);
    for (unsigned k = 0; k < n; k++)
        mac[k] = (uint8_t)b[k];
    return n;
}

/* The MAC of the interface called name, from sysfs. */
static unsigned interface_mac(const char *name, uint8_t mac[8])
{
    char path[64], text[64] = "";
    FILE *f;
    snprintf(path, sizeof path, "/sys/class/net/%s/address", name);
    if ((f = fopen(path, "r")) == NULL)
        return 0;
    if (fgets(text, sizeof text, f) == NULL)
        text[0] = 0;
    fclose(f);
    return parse_mac(text, mac);
}

/* The complete /proc/net/arp entry for dest (on device, when one is named); its MAC length. */
static unsigned arp_cache_lookup(uint32_t dest, const char *device, uint8_t mac[8])
{
    char line[256], ip[64], hw[64], dev[IF_NAMESIZE + 1];
    unsigned type, flags, length = 0;
    struct in_addr a;
    FILE *f = fopen("/proc/net/arp", "r");
    if (f == NULL)
        return 0;
    while (length == 0 && fgets(line, sizeof line, f) != NULL) {
        if (sscanf(line, "%63s 0x%x 0x%x %63s %*s %16s", ip, &type, &flags, hw, dev) == 5
            && inet_pton(AF_INET, ip, &a) == 1 && a.s_addr == dest
            && (flags & ATF_COM) && (device == NULL || strcmp(device, dev) == 0))
            length = parse_mac(hw, mac);
    }
    fclose(f);
    return length;
}

int SendARP(uint32_t DestIP, uint32_t SrcIP, uint8_t *pMacAddr, uint32_t *PhyAddrLen)
{
    char device[IF_NAMESIZE];
    uint8_t mac[8];
    unsigned length = 0;
    struct sockaddr_in to = { .sin_family = AF_INET, .sin_port = htons(9), .sin_addr.s_addr = DestIP };
    struct sockaddr_in from = { .sin_family = AF_INET, .sin_addr.s_addr = SrcIP };
    int s, waited;

    if (pMacAddr == NULL || PhyAddrLen == NULL || *PhyAddrLen == 0 || DestIP == 0)
        return ERROR_INVALID_PARAMETER;
    if (SrcIP != 0 && !local_interface(SrcIP, device))
        return ERROR_INVALID_PARAMETER;

    if (local_interface(DestIP, device)) {
        /* One of this host's own addresses: its interface's MAC, as Windows answers. */
        length = interface_mac(device, mac);
    } else {
        /* A datagram to the discard port makes the kernel resolve the next hop from SrcIP. */
        if ((s = socket(AF_INET, SOCK_DGRAM, 0)) < 0)
            return ERROR_GEN_FAILURE;
        if ((SrcIP != 0 && bind(s, (struct sockaddr *)&from, sizeof from) != 0)
            || sendto(s, "", 0, 0, (struct sockaddr *)&to, sizeof to) < 0) {
            int e = errno;
            close(s);
            return (e == EACCES || e == EPERM) ? ERROR_ACCESS_DENIED : ERROR_BAD_NET_NAME;
        }
        close(s);
        for (waited = 0; waited <= SENDARP_WAIT_MS && length == 0; waited += 50) {
            length = arp_cache_lookup(DestIP, SrcIP != 0 ? device : NULL, mac);
            if (length == 0) {
                struct timespec pause = { 0, 50 * 1000 * 1000 };
                nanosleep(&pause, NULL);
            }
        }
    }
    if (length == 0)
        return ERROR_BAD_NET_NAME;
    if (length > *PhyAddrLen)
        length = *PhyAddrLen;
    memcpy(pMacAddr, mac, length);
    *PhyAddrLen = length;
    return NO_ERROR;
}

/* SIOCSARP / SIOCDARP for the row's address on the interface with the row's index. */
static int arp_ioctl(unsigned long request, const MIB_IPNETROW *row)
{
    struct arpreq req;
    struct sockaddr_in *pa = (struct sockaddr_in *)&req.arp_pa;
    int s, rc;

    if (row == NULL)
        return ERROR_INVALID_PARAMETER;
    memset(&req, 0, sizeof req);
    if (if_indextoname(row->dwIndex, req.arp_dev) == NULL)
        return ERROR_INVALID_PARAMETER;
    pa->sin_family = AF_INET;
    pa->sin_addr.s_addr = row->dwAddr;
    if (request == SIOCSARP) {
        if (row->dwPhysAddrLen == 0 || row->dwPhysAddrLen > sizeof row->bPhysAddr)
            return ERROR_INVALID_PARAMETER;
        req.arp_ha.sa_family = ARPHRD_ETHER;
        memcpy(req.arp_ha.sa_data, row->bPhysAddr, row->dwPhysAddrLen);
        /* MIB_IPNET_TYPE_STATIC (4) is a permanent entry, the others dynamic. */
        req.arp_flags = ATF_COM | (row->dwType == 4 ? ATF_PERM : 0);
    }
    if ((s = socket(AF_INET, SOCK_DGRAM, 0)) < 0)
        return ERROR_GEN_FAILURE;
    rc = ioctl(s, request, &req);
    close(s);
    if (rc == 0)
        return NO_ERROR;
    switch (errno) {
    case ENXIO:
        return ERROR_NOT_FOUND;
    case EPERM:
    case EACCES:
        return ERROR_ACCESS_DENIED;
    case EINVAL:
    case ENETUNREACH:
        return ERROR_INVALID_PARAMETER;
    default:
        return ERROR_GEN_FAILURE;
    }
}

int CreateIpNetEntry(MIB_IPNETROW *pArpEntry)
{
    return arp_ioctl(SIOCSARP, pArpEntry);
}

int DeleteIpNetEntry(MIB_IPNETROW *pArpEntry)
{
    return arp_ioctl(SIOCDARP, pArpEntry);
}
